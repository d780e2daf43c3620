/*
 * Places and solves the Pug plug-in's Grasshopper components from the console, or lists them when
 * no definition file is given. Each definition line goes through Run, which tokenizes it and
 * either places a new component or finds one already placed. Assign then turns each INPUT=VALUE
 * into wires or persistent data, and the component is solved and printed. Document and Placed hold
 * the components across lines, so a component must be placed on an earlier line than any line that
 * wires to it or sets its inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Pug.UIWidgets;

namespace PugHost
{
    /// <summary>
    /// Does Grasshopper's part for the Pug plug-in on the console. Without arguments it lists the
    /// plug-in's components; with a definition file it places and solves components a line at a
    /// time:
    ///   NAME = CLASS [UNIT] INPUT=VALUE ...   places a component (UNIT: an evaluation unit's name)
    ///   NAME INPUT=VALUE ...                  sets inputs of a placed component and solves it again
    /// VALUE: true/false, a number, text ("..." when it holds spaces), a comma list, branches
    /// separated by |, or OTHER.OUTPUT to wire another component's output (a comma list of them
    /// wires several). # starts a comment.
    /// </summary>
    public static class Program
    {
        // Pug's GHWriter replaces Console.Out; the host keeps the console it started with.
        private static readonly TextWriter Out = Console.Out;
        /// <summary>
        /// Every placed component is added here and none is removed.
        /// </summary>
        private static readonly GH_Document Document = new GH_Document();
        /// <summary>
        /// Maps the names given in the definition to components; Run looks names up here and Assign
        /// wires OTHER.OUTPUT through it.
        /// </summary>
        private static readonly Dictionary<string, GH_Component> Placed = new Dictionary<string, GH_Component>();
        /// <summary>
        /// Set first in Main; ComponentTypes and List read it.
        /// </summary>
        private static Assembly pug;

        public static int Main(string[] args)
        {
            pug = Assembly.Load("Pug");
            if (args.Length == 0)
            {
                List();
                return 0;
            }
            // A failing line is reported and counted, and the following lines still run; the exit
            // code is 1 when any line failed.
            int errors = 0;
            string[] lines = File.ReadAllLines(args[0]);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Out.WriteLine("> " + line);
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    errors++;
                    // Activator.CreateInstance wraps a constructor's exception in
                    // TargetInvocationException, so the inner message is shown when there is one.
                    Out.WriteLine("  error on line " + (i + 1) + ": " + (e.InnerException ?? e).Message);
                }
            }
            return errors == 0 ? 0 : 1;
        }

        private static IEnumerable<Type> ComponentTypes()
        {
            // Both listing and placing use this set, so a class left out here, for lack of a
            // parameterless constructor for instance, cannot be placed by name.
            return pug.GetTypes().Where(type => type.IsPublic && !type.IsAbstract && type.IsSubclassOf(typeof(GH_Component)) && type.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>
        /// The plug-in's name, version and description, then its components by category and
        /// subcategory, each with its class, exposure, units and parameters.
        /// </summary>
        private static void List()
        {
            // First throws when the assembly has no GH_AssemblyInfo subclass.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(pug.GetTypes().First(type => type.IsSubclassOf(typeof(GH_AssemblyInfo))));
            Out.WriteLine(info.Name + " " + info.AssemblyVersion);
            Out.WriteLine(info.Description);
            var components = new List<GH_Component>();
            foreach (Type type in ComponentTypes())
            {
                try
                {
                    components.Add((GH_Component)Activator.CreateInstance(type));
                }
                catch (TargetInvocationException e)
                {
                    // A component whose constructor throws is reported and left out, and the
                    // others still list.
                    Out.WriteLine(type.Name + " cannot be created: " + e.InnerException.Message);
                }
            }
            foreach (var group in components.GroupBy(c => c.Category + " > " + c.SubCategory).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                Out.WriteLine();
                Out.WriteLine(group.Key);
                // false sorts before true, so hidden components go last in each group; the others
                // follow the exposure values' order, then the name.
                foreach (GH_Component component in group.OrderBy(c => c.Exposure == GH_Exposure.hidden).ThenBy(c => c.Exposure).ThenBy(c => c.Name))
                {
                    Out.WriteLine("  " + component.Name + " (" + component.GetType().Name + ", " + component.Exposure + ")");
                    if (component is GH_SwitcherComponent switcher)
                    {
                        Out.WriteLine("    units: " + string.Join(" | ", switcher.EvaluationUnits.Units.Select(unit => unit.Name)));
                    }
                    Out.WriteLine("    in: " + Describe(component.Params.Input));
                    Out.WriteLine("    out: " + Describe(component.Params.Output));
                }
            }
        }

        private static string Describe(List<IGH_Param> parameters)
        {
            return string.Join(", ", parameters.Select(p =>
            {
                var notes = new List<string>();
                // The nickname is noted only when it differs from the trimmed name.
                if (p.NickName != p.Name.Trim())
                {
                    notes.Add(p.NickName);
                }
                if (p.Access != GH_ParamAccess.item)
                {
                    notes.Add(p.Access.ToString());
                }
                if (p.Optional)
                {
                    notes.Add("optional");
                }
                return p.Name.Trim() + (notes.Count > 0 ? " (" + string.Join(", ", notes) + ")" : "");
            }));
        }

        private static void Run(string line)
        {
            // A token is a run of quoted text, bracketed text and characters other than
            // whitespace, quote and '['. For example, box = Box [Unit A] x="a b" gives box, =,
            // Box, [Unit A] and x="a b".
            List<string> tokens = Regex.Matches(line, @"(?:""[^""]*""|\[[^\]]*\]|[^\s""\[])+").Cast<Match>().Select(m => m.Value).ToList();
            string name = tokens[0];
            GH_Component component;
            int first = 1;
            if (tokens.Count >= 3 && tokens[1] == "=")
            {
                Type type = ComponentTypes().FirstOrDefault(t => t.Name == tokens[2] || t.FullName == tokens[2])
                    ?? throw new ArgumentException("No component class " + tokens[2]);
                component = (GH_Component)Activator.CreateInstance(type);
                Document.AddObject(component, false);
                first = 3;
                // A fourth token without '=' names the evaluation unit; Unquote strips its
                // brackets or quotes.
                if (tokens.Count > 3 && !tokens[3].Contains("="))
                {
                    var switcher = component as GH_SwitcherComponent ?? throw new ArgumentException(tokens[2] + " has no evaluation units");
                    switcher.SwitchUnit(Unquote(tokens[3]));
                    first = 4;
                }
                // Placing a name again points it at the new component.
                Placed[name] = component;
            }
            else if (!Placed.TryGetValue(name, out component))
            {
                throw new ArgumentException("No component named " + name);
            }
            // Tokens apply in order, so a later token for the same input replaces an earlier one.
            foreach (string token in tokens.Skip(first))
            {
                Assign(component, token);
            }
            var watch = Stopwatch.StartNew();
            component.ComputeData();
            Print(name, component);
            // The watch is read after Print, so the time includes printing the outputs.
            Out.WriteLine("  (" + watch.ElapsedMilliseconds + " ms)");
        }

        /// <summary>
        /// INPUT=VALUE: wires the input to OTHER.OUTPUT (several, comma-separated), or makes the
        /// value its persistent data.
        /// </summary>
        private static void Assign(GH_Component component, string token)
        {
            int equals = token.IndexOf('=');
            // Rejects a token with no '=' and one with an empty input name.
            if (equals <= 0)
            {
                throw new ArgumentException("Expected INPUT=VALUE, not " + token);
            }
            IGH_Param input = Find(component.Params.Input, Unquote(token.Substring(0, equals)), "input");
            string value = token.Substring(equals + 1);
            // Clearing the sources first makes every assignment replace the input's previous
            // wiring, whether the new value is wires or data.
            input.RemoveAllSources();
            List<Match> wires = Split(value, ',').Select(part => Regex.Match(part, @"^(\w+)\.(.+)$")).ToList();
            // Wires only when every comma part is OTHER.OUTPUT with OTHER already placed. For
            // example, a.Result,b.Result adds two sources, while 1.5 is parsed as data unless a
            // component named 1 was placed.
            if (wires.All(wire => wire.Success && Placed.ContainsKey(wire.Groups[1].Value)))
            {
                foreach (Match wire in wires)
                {
                    input.AddSource(Find(Placed[wire.Groups[1].Value].Params.Output, Unquote(wire.Groups[2].Value), "output"));
                }
                return;
            }
            // "1,2|3" gives two branches, [1, 2] and [3].
            List<List<object>> branches = Split(value, '|').Select(branch => Split(branch, ',').Select(Parse).ToList()).ToList();
            if (branches.Count == 1)
            {
                ((dynamic)input).SetPersistentData(branches[0].ToArray());
                return;
            }
            // Branch i goes to path {i} with its items wrapped in GH_ObjectWrapper, so "1,2|3"
            // gives {0}: 1, 2 and {1}: 3.
            var tree = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < branches.Count; i++)
            {
                tree.AppendRange(branches[i].Select(item => (IGH_Goo)new GH_ObjectWrapper(item)), new GH_Path(i));
            }
            ((dynamic)input).SetPersistentData(tree);
        }

        /// <summary>
        /// By name, else nickname, else index.
        /// </summary>
        private static IGH_Param Find(List<IGH_Param> parameters, string key, string kind)
        {
            // Both names are compared trimmed, so a parameter named "0" is matched before index 0.
            // A key that is not a number, or is outside the list, falls through to the exception.
            return parameters.FirstOrDefault(p => p.Name.Trim() == key)
                ?? parameters.FirstOrDefault(p => p.NickName.Trim() == key)
                ?? (int.TryParse(key, out int index) && index >= 0 && index < parameters.Count ? parameters[index] : null)
                ?? throw new ArgumentException("No " + kind + " named " + key);
        }

        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                // Each quote toggles the state, and the quotes stay in the part for Parse to
                // strip. For example, "a,b",c splits into "a,b" and c. The result always has at
                // least one part, and an empty text gives one empty part.
                quoted ^= c == '"';
                if (c == separator && !quoted)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            parts.Add(part.ToString());
            return parts;
        }

        private static string Unquote(string text)
        {
            // Strips one outer pair only, either quotes or brackets.
            bool wrapped = text.Length >= 2 && (text[0] == '"' && text[text.Length - 1] == '"' || text[0] == '[' && text[text.Length - 1] == ']');
            return wrapped ? text.Substring(1, text.Length - 2) : text;
        }

        private static object Parse(string item)
        {
            // A quoted item stays text, so "true" or "3" in quotes is not converted.
            if (item.StartsWith("\""))
            {
                return Unquote(item);
            }
            if (bool.TryParse(item, out bool flag))
            {
                return flag;
            }
            // Integers are tried before doubles, so 3 stays an int while 3.0 and 1e3 become
            // doubles. The invariant culture reads '.' as the decimal point, and anything unparsed
            // is kept as raw text.
            if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer))
            {
                return integer;
            }
            if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            return item;
        }

        /// <summary>
        /// Every output (a list comma-separated, a tree one branch a line), then the messages.
        /// </summary>
        private static void Print(string name, GH_Component component)
        {
            foreach (IGH_Param output in component.Params.Output)
            {
                IGH_Structure data = output.VolatileData;
                string label = "  " + name + "." + output.NickName + " = ";
                // An output with one path or none prints on one line, labelled with its nickname.
                if (data.Paths.Count <= 1)
                {
                    Out.WriteLine(label + (data.IsEmpty ? "(no data)" : Join(data.get_Branch(data.Paths[0]))));
                    continue;
                }
                Out.WriteLine(label);
                foreach (GH_Path path in data.Paths)
                {
                    Out.WriteLine("    " + path + " " + Join(data.get_Branch(path)));
                }
            }
            // Messages are printed by level, errors first, then warnings, then remarks.
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            {
                foreach (string message in component.RuntimeMessages(level))
                {
                    Out.WriteLine("  " + level + ": " + message);
                }
            }
        }

        private static string Join(IList items)
        {
            // Null items print as <null>, so they still show in the list.
            return string.Join(", ", items.Cast<object>().Select(item => item?.ToString() ?? "<null>"));
        }
    }
}
