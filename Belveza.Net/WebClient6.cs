namespace Belveza.Net.WebClient
{
    /// <summary>
    /// The web client of the Belveza tools (query string, download as string)
    /// </summary>
    public class WebClient6 : System.Net.WebClient
    {
    }
}
