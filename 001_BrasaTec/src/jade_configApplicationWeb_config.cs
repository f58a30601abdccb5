/*
 * Holds the settings of one web application entry for XmlSerializer. Each public property maps to
 * an unqualified child element of the same name and is backed by a private field. The type is
 * marked anonymous, so it binds to an element whose schema type is declared inline rather than to
 * a named type. The class has no logic, so any validation or conversion of these values happens in
 * the code that uses it.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[ GeneratedCode( "xsd" , "4.8.3928.0" ) ]
[ Serializable ]
[ DebuggerStepThrough ]
[ DesignerCategory( "code" ) ]
[ XmlType( AnonymousType = true ) ]
public class jade_configApplicationWeb_config
{
    private string connection_nameField;

    /// <summary>
    /// Elements typed as integer are stored as strings, so their text passes through unchanged and
    /// callers must parse it; for example, "30" for session_timeout stays the string "30".
    /// </summary>
    private string application_copiesField;

    private string session_timeoutField;

    /// <summary>
    /// Boolean fields default to false when their element is absent, so a missing element and an
    /// explicit false cannot be told apart.
    /// </summary>
    private bool disable_messagesField;

    private string output_maximum_lengthField;

    private string log_file_nameField;

    private bool disable_loggingField;

    private bool prompt_on_shutdownField;

    private bool firewallField;

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public string connection_name
    {
        get { return connection_nameField; }
        set { connection_nameField = value; }
    }

    /// <summary>
    /// DataType "integer" declares the element as xsd:integer in the schema, while the C# property
    /// remains a string.
    /// </summary>
    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified , DataType = "integer" ) ]
    public string application_copies
    {
        get { return application_copiesField; }
        set { application_copiesField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified , DataType = "integer" ) ]
    public string session_timeout
    {
        get { return session_timeoutField; }
        set { session_timeoutField = value; }
    }

    /// <summary>
    /// XML boolean text may be true, false, 1 or 0 when read, and is written back as true or false.
    /// </summary>
    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public bool disable_messages
    {
        get { return disable_messagesField; }
        set { disable_messagesField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified , DataType = "integer" ) ]
    public string output_maximum_length
    {
        get { return output_maximum_lengthField; }
        set { output_maximum_lengthField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public string log_file_name
    {
        get { return log_file_nameField; }
        set { log_file_nameField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public bool disable_logging
    {
        get { return disable_loggingField; }
        set { disable_loggingField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public bool prompt_on_shutdown
    {
        get { return prompt_on_shutdownField; }
        set { prompt_on_shutdownField = value; }
    }

    [ XmlElement( Form = System.Xml.Schema.XmlSchemaForm.Unqualified ) ]
    public bool firewall
    {
        get { return firewallField; }
        set { firewallField = value; }
    }
}
