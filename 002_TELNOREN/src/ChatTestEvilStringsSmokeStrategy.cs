/// <summary>
/// Opens chat and sends messages that tend to break text handling: empty, blank, very long, markup,
/// format placeholders, quotes and escapes, and non-Latin scripts.
/// </summary>
public class ChatTestEvilStringsSmokeStrategy : ISmokeStrategy
{
	private static readonly string[] EvilStrings = {
		"",
		"   ",
		new string('W', 2000),
		"[ff0000]red[-] [b]bold[/b] [url=x]link[/url]",
		"<b>bold</b> <script>x</script>",
		"{0} {1} %s %d %n {{}}",
		"\"quoted\" 'single' `back` \\ \\n \\0",
		"line one\nline two\r\nline three\ttab",
		"Ünïcödé ñ ß 漢字 かな 한국어 العربية עברית",
		"\u200B\u200E\u202E reversed",
	};

	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.GoToChat();
		for (int i = 0; i < EvilStrings.Length; ++i)
		{
			smokeTool.SendChatMessage(EvilStrings[i]);
		}
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
