// Stand-in for the bug tracker that the crash reporter (stubs/FogBugz/BugReport.cs, called from
// src/App.xaml.cs) submits to: an HTTP form post of ScoutUserName, ScoutProject, ScoutArea,
// Description and Extra. It listens on a loopback address only, files each report as a numbered
// text file in its reports folder (second argument, else BugReports in the working directory) and
// answers with the number the report was filed under.
string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "BugReports");
Directory.CreateDirectory(folder);
object filing = new object();

WebApplication app = WebApplication.Create(args);
app.MapPost("/scoutSubmit.asp", async (HttpRequest request) =>
{
	if (!request.HasFormContentType)
		return Results.BadRequest();
	IFormCollection form = await request.ReadFormAsync();
	string report =
		"User: " + form["ScoutUserName"] + "\n" +
		"Project: " + form["ScoutProject"] + "\n" +
		"Area: " + form["ScoutArea"] + "\n" +
		"Description: " + form["Description"] + "\n\n" +
		form["Extra"];
	int number;
	lock (filing)
	{
		number = Directory.GetFiles(folder, "*.txt")
			.Select(file => int.TryParse(Path.GetFileNameWithoutExtension(file), out int filed) ? filed : 0)
			.DefaultIfEmpty().Max() + 1;
		File.WriteAllText(Path.Combine(folder, number + ".txt"), report);
	}
	return Results.Text("Report " + number + " filed.", "text/plain; charset=utf-8");
});
app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:8732");
