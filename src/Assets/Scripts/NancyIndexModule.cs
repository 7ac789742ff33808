/*
 * Serves a fixed HTML page at the root path, reporting that the API server is running.
 */
using Nancy;

public class NancyIndexModule : NancyModule
{
    private const string IndexPage = @"
            <html><body>
            <h1>Api Server Running.</h1>
            </body></html>
            ";

    public NancyIndexModule()
    {
        Get["/"] = parameter => IndexPage;
    }
}
