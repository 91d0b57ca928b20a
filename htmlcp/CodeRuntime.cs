/*
 * Compiles a block of user code into an in-memory assembly by wrapping it in a generated Result
 * class, then runs that class's GetCode method through reflection and returns the text the block
 * left in the response. GetString first looks for a compiled assembly in the caller's cache, keyed
 * by the hash of the source text. It compiles through GetAssembly only when the cache has none,
 * and then stores the result. Compiler errors come back as HtmlcpException, which GetString turns
 * into an HTML error paragraph.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using Webserver.Webserver.Config;
using Webserver.xlib;


namespace htmlcp
{
    /// <summary>
    /// Carries the compiler's error text. GetString catches only this type, so any other exception,
    /// including one raised while the user code runs, reaches the caller.
    /// </summary>
    public class HtmlcpException:System.Exception
    {
        public HtmlcpException(string text):base(text)
        {
        }
    }

    public class CodeRuntime
    {
        private HTMLCP.Response currentResponse;

        /// <summary>
        /// Wraps the code in a compilation unit for the configured language, compiles it and
        /// returns the assembly, or throws with every compiler error. For C#, usings ["System.IO"]
        /// and the code "int a=1;" give "using HTMLCP;\r\nusing System.IO;\r\npublic class
        /// Result{public void GetCode(...){int a=1;}}". For a language name other than csharp or
        /// visualbasic, the source stays empty.
        /// </summary>
        private Assembly GetAssembly(string code, Configuration config)
        {
            // The provider of the language whose source is built below.
            CodeDomProvider oCodeDomProvider = CodeDomProvider.CreateProvider(config.CompileLanguage);

            //CompilerParameters erstellen      
            CompilerParameters oCompilerParameters = new CompilerParameters();

            //Referenzen hinzufügen      
            foreach (string AssemblyFile in config.Assemlies)
            {
                oCompilerParameters.ReferencedAssemblies.Add(AssemblyFile);
            }
            // Added after the configured references, because the generated signature names types
            // from the htmlcp and HTMLCP namespaces.
            oCompilerParameters.ReferencedAssemblies.Add("htmlcp.dll");

            // A library target is needed because the generated class has no entry point.
            oCompilerParameters.CompilerOptions = "/t:library";
            oCompilerParameters.GenerateInMemory = true;

            StringBuilder sCompiledSource = new StringBuilder();
            if (config.CompileLanguage=="csharp")
            {
                //CompilerUnit zusammenbauen
                sCompiledSource.Append(string.Format("using {0};\r\n", "HTMLCP"));
                foreach (string NameSpaces in config.usings)
                {
                    sCompiledSource.Append(string.Format("using {0};\r\n", NameSpaces));
                }
                sCompiledSource.Append("public class Result{");
                sCompiledSource.Append("public void GetCode(htmlcp.Request Request, HTMLCP.Response Response, HTMLCP.HttpContext Context, HTMLCP.HtmlcpServer Server){");
                // The code is pasted verbatim as the method body, so it must be statements that
                // compile inside GetCode, and it may use the four parameter names.
                sCompiledSource.Append(code);
                sCompiledSource.Append("}}");
            }
            else
                if (config.CompileLanguage == "visualbasic")
                {
                    //CompilerUnit zusammenbauen
                    sCompiledSource.Append(string.Format("Imports {0}\r\n", "HTMLCP"));
                    foreach (string NameSpaces in config.usings)
                    {
                        sCompiledSource.Append(string.Format("Imports {0}\r\n", NameSpaces));
                    }
                    sCompiledSource.Append("Public Class Result\r\n");
                    sCompiledSource.Append("Public Sub GetCode(ByRef Request As htmlcp.Request, ByRef Response As HTMLCP.Response, ByRef Context As HTMLCP.HttpContext, ByRef Server As HTMLCP.HtmlcpServer)\r\n");
                    sCompiledSource.Append(code);
                    sCompiledSource.Append("\r\nEnd Sub\r\n");
                    sCompiledSource.Append("End Class");
                }

            //Kompilieren
            CompilerResults oCompilerResults = oCodeDomProvider.CompileAssemblyFromSource(oCompilerParameters,
                                                                 sCompiledSource.ToString());   
 
            //Fehlerauswertung
            if (oCompilerResults.Errors.HasErrors)
            {
                string errorsstring = "";
                foreach (var error in oCompilerResults.Errors)
                {
                    // Each error is followed by "<br/>" because the message ends up inside the
                    // HTML paragraph that GetString returns.
                    errorsstring = errorsstring + error.ToString()+"<br/>";
                }
                throw new HtmlcpException(errorsstring);
            }        
 
            return oCompilerResults.CompiledAssembly;
        }

        public HTMLCP.Response response
        {
            get
            {
                return this.currentResponse;
            }
            set
            {
                this.currentResponse = value;
            }
        }

        /// <summary>
        /// Runs one block and returns its output, leaving Request.Tag null. If the cache already
        /// holds an assembly under code.GetHashCode(), that assembly is reused, so a block repeated
        /// with the same cache compiles only once.
        /// </summary>
        public string GetString(string code, string Method, Dictionary<string, string> QueryString, Dictionary<string, string> FormData, Dictionary<string, string> Cookies, Configuration config,HTMLCP.Response response, HTMLCP.HttpContext Context, HTMLCP.AssemblyCache Cache, string VirtualPath)
        {
            try
            {

            this.response = response;
            Assembly execute;
            if ((execute = Cache.GetAssembly(code.GetHashCode())) == null)
            {
                execute = GetAssembly(code, config);
                Cache.PutAsembly(code.GetHashCode(), execute);
            }

            object o = execute.CreateInstance("Result"); //Create an instance
            MethodInfo GetCodeMethod = o.GetType().GetMethod("GetCode");

            htmlcp.Request Request = new htmlcp.Request();
            Request.Method = Method;
            Request.QueryString = QueryString;
            Request.FormData=FormData;
            Request.Cookies=Cookies;
            Request.VirtualPath = VirtualPath;
            Request.Tag = null;

            HTMLCP.HtmlcpServer server = new HTMLCP.HtmlcpServer();
            server.Variables.FileName = "ServerVariables.xml";
            HTMLCP.VariableCollection variables=Context.Variables;
            // A fresh HttpContext is built for this run. The passed context's Variables are copied
            // onto it so that values stored there stay visible to the code.
            Context = new HTMLCP.HttpContext(Request, server, config,Cache);
            Context.Variables = variables;
            // The array must follow the parameter order of the GetCode signature generated in
            // GetAssembly.
            GetCodeMethod.Invoke(o, new object[] { Request, response, Context,server});

            string _res = response.Code;
            // Code is cleared after it is read, so the next block run with the same Response
            // object returns only its own output.
            response.Code = "";
            return _res;

            }
            catch (HtmlcpException ex)
            {
                return "<p>Fehler beim parsen des htmlcp Codes:" + ex.Message + "</p>";
            }
            
        }

        /// <summary>
        /// Follows the same steps as the other overload, except that the caller's Tag is stored on
        /// the Request for the user code to read.
        /// </summary>
        public string GetString(string code, string Method, Dictionary<string, string> QueryString, Dictionary<string, string> FormData, Dictionary<string, string> Cookies, Configuration config, HTMLCP.Response response, HTMLCP.HttpContext Context, HTMLCP.AssemblyCache Cache, string VirtualPath, object Tag)
        {
             try
             {
            this.response = response;
            Assembly execute;
            if ((execute = Cache.GetAssembly(code.GetHashCode())) == null)
            {
                execute = GetAssembly(code, config);
                Cache.PutAsembly(code.GetHashCode(), execute);
            }

            object o = execute.CreateInstance("Result"); //Create an instance
            MethodInfo GetCodeMethod = o.GetType().GetMethod("GetCode");

            htmlcp.Request Request = new htmlcp.Request();
            Request.Method = Method;
            Request.QueryString = QueryString;
            Request.FormData=FormData;
            Request.Cookies=Cookies;
            Request.VirtualPath = VirtualPath;
            Request.Tag = Tag;
          
            HTMLCP.HtmlcpServer server = new HTMLCP.HtmlcpServer();
            server.Variables.FileName = "ServerVariables.xml";
            HTMLCP.VariableCollection variables=Context.Variables;
            Context = new HTMLCP.HttpContext(Request, server, config,Cache);
            Context.Variables = variables;
            GetCodeMethod.Invoke(o, new object[] { Request, response, Context, server });

            string _res = response.Code;
            response.Code = "";
            return _res;

            }
            catch (HtmlcpException ex)
            {
                return "<p>Fehler beim parsen des htmlcp Codes:" + ex.Message + "</p>";
            }
        }

    }
}
