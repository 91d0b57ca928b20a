namespace HTMLCP
{
    /// <summary>
    /// The page writes its output into Code.
    /// </summary>
    public class Response
    {
        public string Code { get; set; } = "";
    }
}
