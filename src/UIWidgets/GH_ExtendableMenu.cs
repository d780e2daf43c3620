/*
 * Records a menu's fixed Id and Tag, a settable Name, an open flag and the plugs it groups; Expand
 * and Collapse only set that flag.
 */
using System.Collections.Generic;

namespace Pug.UIWidgets
{
    /// <summary>
    /// A foldable group of a unit's inputs on the component.
    /// </summary>
    public class GH_ExtendableMenu
    {
        public GH_ExtendableMenu(int id, string tag)
        {
            Id = id;
            Tag = tag;
        }

        public int Id { get; }

        public string Tag { get; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to false, so a new menu starts collapsed until Expand is called.
        /// </summary>
        public bool Expanded { get; private set; }

        public List<ExtendedPlug> Inputs { get; } = new List<ExtendedPlug>();

        public void Expand()
        {
            Expanded = true;
        }

        public void Collapse()
        {
            Expanded = false;
        }

        public void RegisterInputPlug(ExtendedPlug plug)
        {
            // There is no duplicate check, so a plug registered twice is listed twice.
            Inputs.Add(plug);
        }
    }
}
