namespace HTMLCP
{
    /// <summary>
    /// Variables are kept in the file named by Variables.FileName, so they outlive the request.
    /// </summary>
    public class HtmlcpServer
    {
        public VariableCollection Variables { get; set; } = new VariableCollection();
    }
}
