using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Pug.UIWidgets
{
    /// <summary>
    /// One set of inputs and outputs a switcher component can take on; the component shows the
    /// active unit's parameters after its own.
    /// </summary>
    public class EvaluationUnit
    {
        public EvaluationUnit(string name, string displayName, string description, Bitmap icon = null)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Icon = icon;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public Bitmap Icon { get; set; }

        public List<ExtendedPlug> Inputs { get; } = new List<ExtendedPlug>();

        public List<ExtendedPlug> Outputs { get; } = new List<ExtendedPlug>();

        public List<GH_ExtendableMenu> Menus { get; } = new List<GH_ExtendableMenu>();

        public void RegisterInputParam(IGH_Param parameter, string name, string nickName, string description)
        {
            RegisterInputParam(parameter, name, nickName, description, GH_ParamAccess.item);
        }

        /// <summary>
        /// A default value becomes the input's persistent data.
        /// </summary>
        public void RegisterInputParam(IGH_Param parameter, string name, string nickName, string description, GH_ParamAccess access, IGH_Goo defaultValue = null)
        {
            Inputs.Add(new ExtendedPlug(Describe(parameter, name, nickName, description, access)));
            if (defaultValue != null)
            {
                // The parameter's goo type is not known here, so its SetPersistentData is found at run time.
                parameter.GetType().GetMethod("SetPersistentData", new[] { typeof(object[]) }).Invoke(parameter, new object[] { new object[] { defaultValue } });
            }
        }

        public void RegisterOutputParam(IGH_Param parameter, string name, string nickName, string description)
        {
            Outputs.Add(new ExtendedPlug(Describe(parameter, name, nickName, description, GH_ParamAccess.item)));
        }

        public void AddMenu(GH_ExtendableMenu menu)
        {
            Menus.Add(menu);
        }

        private static IGH_Param Describe(IGH_Param parameter, string name, string nickName, string description, GH_ParamAccess access)
        {
            parameter.Name = name;
            parameter.NickName = nickName;
            parameter.Description = description;
            parameter.Access = access;
            return parameter;
        }
    }

    /// <summary>
    /// A unit's parameter, with the names of the enum values an integer input stands for.
    /// </summary>
    public class ExtendedPlug
    {
        public ExtendedPlug(IGH_Param parameter)
        {
            Parameter = parameter;
        }

        public IGH_Param Parameter { get; }

        public List<string> EnumInput { get; set; }
    }
}
