// Stand-in for the KTPlay SDK's error record (global class KTError): a code and a text.

public class KTError
{
	public int code;
	public string description;

	public KTError(int code, string description)
	{
		this.code = code;
		this.description = description;
	}
}
