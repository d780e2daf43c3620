// Stand-in for Grasshopper's document objects (Grasshopper.Kernel): GH_DocumentObject, the base of
// components and parameters with their description and runtime messages, and GH_Document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    public abstract class GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        internal GH_Document document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }

        public string NickName { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public string SubCategory { get; set; }

        public virtual IEnumerable<string> Keywords => Enumerable.Empty<string>();

        public abstract Guid ComponentGuid { get; }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected virtual Bitmap Icon => null;

        /// <summary>
        /// The document the object was added to, null before that.
        /// </summary>
        public GH_Document OnPingDocument()
        {
            return document;
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(message => message.Key == level).Select(message => message.Value).ToList();
        }

        public void ClearRuntimeMessages()
        {
            messages.Clear();
        }
    }

    /// <summary>
    /// A document that is never saved, so it has no file path.
    /// </summary>
    public class GH_Document
    {
        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();

        public string FilePath => null;

        public bool AddObject(GH_DocumentObject obj, bool update)
        {
            obj.document = this;
            Objects.Add(obj);
            return true;
        }
    }
}
