// STAND-IN for Microsoft.Office.Core (Office's shared COM types): the custom XML parts of a workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public class CustomXMLPart
    {
        private readonly List<CustomXMLPart> _owner;
        private readonly Action _changed;

        internal CustomXMLPart(List<CustomXMLPart> owner, string xml, Action changed)
        {
            _owner = owner;
            _changed = changed;
            XML = xml;
            XDocument.Parse(xml);
        }

        public string XML { get; private set; }

        /// <summary>The namespace of the part's root element.</summary>
        public string NamespaceURI { get { return XDocument.Parse(XML).Root.Name.NamespaceName; } }

        public void Delete()
        {
            _owner.Remove(this);
            _changed();
        }
    }

    /// <summary>The parts of a workbook, or the ones of them that SelectByNamespace picked; indexed from 1.</summary>
    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> _all;
        private readonly List<CustomXMLPart> _selection;
        private readonly Action _changed;

        internal CustomXMLParts(Action changed)
        {
            _all = new List<CustomXMLPart>();
            _changed = changed;
        }

        private CustomXMLParts(List<CustomXMLPart> all, List<CustomXMLPart> selection, Action changed)
        {
            _all = all;
            _selection = selection;
            _changed = changed;
        }

        private List<CustomXMLPart> Items { get { return _selection ?? _all; } }

        public int Count { get { return Items.Count; } }
        public CustomXMLPart this[object Index] { get { return Items[Convert.ToInt32(Index) - 1]; } }
        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        public CustomXMLParts SelectByNamespace(string NamespaceURI)
        {
            return new CustomXMLParts(_all, _all.Where(p => p.NamespaceURI == NamespaceURI).ToList(), _changed);
        }

        /// <summary>Adds a part; text that is not XML throws.</summary>
        public CustomXMLPart Add(string XML = null, object SchemaCollection = null)
        {
            CustomXMLPart part = new CustomXMLPart(_all, XML, _changed);
            _all.Add(part);
            _changed();
            return part;
        }
    }
}
