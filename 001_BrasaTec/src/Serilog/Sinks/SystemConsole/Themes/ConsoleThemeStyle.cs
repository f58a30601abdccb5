using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Serilog.Sinks.SystemConsole.Themes
{
/// <summary>
/// Indicates which tokens to use available colors for.
/// </summary>
public enum ConsoleThemeStyle
{
    /// <summary>
    /// The default foreground color for ordinary text.
    /// </summary>
    Text,

    /// <summary>
    /// The default foreground color for de-emphasized text.
    /// </summary>
    SecondaryText,

    /// <summary>
    /// The default foreground color for de-emphasized text.
    /// </summary>
    TertiaryText,

    /// <summary>
    /// The foreground color for invalid or unrecognized constructs.
    /// </summary>
    Invalid,

    /// <summary>
    /// The foreground color for <c>null</c> value tokens.
    /// </summary>
    Null,

    /// <summary>
    /// The foreground color for structure property name tokens.
    /// </summary>
    Name,

    /// <summary>
    /// The foreground color for string literal tokens and interpolated scalar values.
    /// </summary>
    String,

    /// <summary>
    /// The foreground color for numeric literal tokens and interpolated scalar values.
    /// </summary>
    Number,

    /// <summary>
    /// The foreground color for boolean literal tokens and interpolated scalar values.
    /// </summary>
    Boolean,

    /// <summary>
    /// The foreground color for other interpolated scalar values.
    /// </summary>
    Scalar,

    /// <summary>
    /// The foreground color for other interpolated scalar values.
    /// </summary>
    [Obsolete("Use ConsoleThemeStyle.Scalar instead")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    Object = Scalar,

    /// <summary>
    /// The foreground color for the verbose level indicator.
    /// </summary>
    LevelVerbose,

    /// <summary>
    /// The foreground color for the debug level indicator.
    /// </summary>
    LevelDebug,

    /// <summary>
    /// The foreground color for the information level indicator.
    /// </summary>
    LevelInformation,

    /// <summary>
    /// The foreground color for the warning level indicator.
    /// </summary>
    LevelWarning,

    /// <summary>
    /// The foreground color for the error level indicator.
    /// </summary>
    LevelError,

    /// <summary>
    /// The foreground and (optionally) background color for the fatal level indicator.
    /// </summary>
    LevelFatal,
}

/// <summary>
/// Represents a single console theme style value.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
public struct SystemConsoleThemeStyle
{
    /// <summary>
    /// The foreground color to use, or <c>null</c> to omit changing the foreground color.
    /// </summary>
    public ConsoleColor? Foreground;

    /// <summary>
    /// The background color to use, or <c>null</c> to omit changing the background color.
    /// </summary>
    public ConsoleColor? Background;
}
}
