using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Razor;
using System.Web.Razor.Generator;

namespace Solvalix.Foundation.Web.Mvc.Razor
{
    /// <summary>
    /// Compiles Razor template text (alert mails, canned responses, planner cards, side-pane
    /// widgets) into template classes and keeps them by cache name, so each text is compiled once.
    /// An entry is found only by name and text together: a changed text under the same name is
    /// compiled afresh, and RemoveFromCache drops every text kept under a name.
    /// </summary>
    public class RazorCacheManager
    {
        private const string GeneratedNamespace = "RazorGenerated";

        private static readonly RazorCacheManager _instance = new RazorCacheManager();

        private static readonly Regex ModelDirective = new Regex(@"^[ \t]*@model[ \t]+(?<type>[^\r\n]+?)[ \t]*(\r?\n|$)", RegexOptions.Multiline);

        private static readonly string[] DefaultNamespaces =
        {
            "System", "System.Collections.Generic", "System.Linq", "System.Text", "System.Web", "System.Globalization"
        };

        private readonly ConcurrentDictionary<string, Type> _cache = new ConcurrentDictionary<string, Type>();

        public static RazorCacheManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Renders template against model. namespaces are added to the template's imports (null
        /// for none); context is handed to the template as UserContext and ViewBag.UserContext;
        /// raw writes values without HTML encoding, as mail needs. A template that does not
        /// compile throws TemplateCompilationException with the compiler's messages.
        /// </summary>
        public string Generate(IEnumerable<string> namespaces, string cacheName, string template, object model, object context = null, bool raw = false)
        {
            template = template ?? string.Empty;

            var type = _cache.GetOrAdd(Key(cacheName, template), k => Compile(namespaces, template));
            var instance = (dynamic)Activator.CreateInstance(type);

            instance.Model = (dynamic)model;
            instance.UserContext = (dynamic)context;
            instance.ViewBag.UserContext = (dynamic)context;
            instance.Raw = raw;

            return instance.Run();
        }

        /// <summary>
        /// Forgets every compiled template kept under the name.
        /// </summary>
        public void RemoveFromCache(string cacheName)
        {
            var prefix = (cacheName ?? string.Empty) + "\0";

            foreach (var key in _cache.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                Type removed;
                _cache.TryRemove(key, out removed);
            }
        }

        private static string Key(string cacheName, string template)
        {
            return (cacheName ?? string.Empty) + "\0" + template;
        }

        private static Type Compile(IEnumerable<string> namespaces, string template)
        {
            var baseClass = typeof(RazorTemplateBase).FullName;
            var match = ModelDirective.Match(template);

            if (match.Success)
            {
                baseClass = typeof(RazorTemplateBase).FullName + "<" + match.Groups["type"].Value + ">";
                template = template.Remove(match.Index, match.Length);
            }

            var className = "Template_" + Guid.NewGuid().ToString("N");
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = baseClass,
                DefaultClassName = className,
                DefaultNamespace = GeneratedNamespace,
                GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo", typeof(System.Web.WebPages.HelperResult).FullName)
            };

            foreach (var name in DefaultNamespaces.Concat(namespaces ?? Enumerable.Empty<string>()))
            {
                host.NamespaceImports.Add(name);
            }

            GeneratorResults razor;

            using (var reader = new StringReader(template))
            {
                razor = new RazorTemplateEngine(host).GenerateCode(reader);
            }

            if (!razor.Success)
            {
                throw new TemplateCompilationException(razor.ParserErrors.Select(e => e.ToString()));
            }

            var parameters = new CompilerParameters
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
                IncludeDebugInformation = false
            };

            foreach (var location in References())
            {
                parameters.ReferencedAssemblies.Add(location);
            }

            CompilerResults results;

            using (var provider = new CSharpCodeProvider())
            {
                results = provider.CompileAssemblyFromDom(parameters, razor.GeneratedCode);
            }

            if (results.Errors.HasErrors)
            {
                throw new TemplateCompilationException(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
            }

            return results.CompiledAssembly.GetType(GeneratedNamespace + "." + className, true);
        }

        /// <summary>
        /// Every assembly loaded from a file, so a template can use the types of its model and of
        /// the application; one file per simple name.
        /// </summary>
        private static IEnumerable<string> References()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Concat(new[] { typeof(RazorTemplateBase).Assembly, typeof(System.Web.WebPages.HelperResult).Assembly, typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly, typeof(System.Dynamic.ExpandoObject).Assembly });

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var assembly in assemblies)
            {
                string location;

                try
                {
                    if (assembly.IsDynamic)
                    {
                        continue;
                    }

                    location = assembly.Location;
                }
                catch (NotSupportedException)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(location) || !seen.Add(assembly.GetName().Name))
                {
                    continue;
                }

                yield return location;
            }
        }
    }

    /// <summary>
    /// A template that Razor could not parse or C# could not compile; the message lists the
    /// errors.
    /// </summary>
    [Serializable]
    public class TemplateCompilationException : Exception
    {
        public TemplateCompilationException(IEnumerable<string> errors)
            : base("The template could not be compiled:" + Environment.NewLine + string.Join(Environment.NewLine, errors))
        {
        }
    }
}
