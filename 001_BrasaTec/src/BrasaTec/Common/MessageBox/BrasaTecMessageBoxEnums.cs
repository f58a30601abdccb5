namespace BrasaTec.Common.MessageBox
{
	// Converted to and from the Windows Forms enums by name, so the member names are theirs.

	public enum BrasaTecDialogResult
	{
		None, OK, Cancel, Abort, Retry, Ignore, Yes, No
	}

	public enum BrasaTecMessageBoxButtons
	{
		OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel
	}

	public enum BrasaTecMessageBoxIcon
	{
		None, Hand, Question, Exclamation, Asterisk, Stop, Error, Warning, Information
	}

	public enum BrasaTecMessageBoxDefaultButton
	{
		Button1, Button2, Button3
	}
}
