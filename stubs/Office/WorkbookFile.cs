// STAND-IN for Excel's file formats: a workbook file of the Excel stand-in is its own plain XML.
//   <Workbook>
//     <Worksheet Name="Sheet1"><Cell Ref="A1">text</Cell><Cell Ref="B2" Type="Number">3.5</Cell></Worksheet>
//     <Name Name="x" RefersTo="=Sheet1!$B$2" />               (Sheet="Sheet1" makes it a name of that sheet)
//     <CustomXMLPart>the part's XML, as text</CustomXMLPart>
//   </Workbook>
// A cell's Type is Number, Boolean or (the default) String. The first sheet is active when opened.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Unlike Excel, whose files also keep formulas, formats and much else, this stub saves and
    /// loads only cell values, names and custom XML parts, and Read also takes an IsAddin attribute
    /// from the root element.
    /// </summary>
    static class WorkbookFile
    {
        public static void Read(Workbook wb, string fullName)
        {
            XElement root = XDocument.Load(fullName).Root;
            foreach (XElement s in root.Elements("Worksheet"))
            {
                Worksheet ws = wb.Worksheets.AddSheet(null, (string)s.Attribute("Name"));
                foreach (XElement c in s.Elements("Cell"))
                {
                    Range cell = Reference.Parse(wb, ws, (string)c.Attribute("Ref"));
                    string type = (string)c.Attribute("Type") ?? "String";
                    object value = type == "Number" ? (object)double.Parse(c.Value, CultureInfo.InvariantCulture)
                        : type == "Boolean" ? (object)bool.Parse(c.Value) : c.Value;
                    ws.CellValues[Worksheet.Key(cell.Row, cell.Column)] = value;
                }
            }
            if (wb.Worksheets.Count == 0) wb.Worksheets.AddSheet(null, "Sheet1");
            foreach (XElement n in root.Elements("Name"))
            {
                string sheet = (string)n.Attribute("Sheet");
                Names names = sheet == null ? wb.Names : wb.Worksheets.Find(sheet).Names;
                names.Add((string)n.Attribute("Name"), (string)n.Attribute("RefersTo"));
            }
            foreach (XElement p in root.Elements("CustomXMLPart"))
                wb.CustomXMLParts.Add(p.Value);
            wb.IsAddin = (bool?)root.Attribute("IsAddin") ?? false;
            wb.SetActiveSheet((Worksheet)wb.Worksheets[1], false);
            wb.Saved = true;
        }

        public static void Write(Workbook wb, string fullName)
        {
            XElement root = new XElement("Workbook");
            foreach (Worksheet ws in wb.Worksheets)
            {
                XElement s = new XElement("Worksheet", new XAttribute("Name", ws.Name));
                foreach (var kv in ws.CellValues.OrderBy(k => k.Key))
                {
                    string a1 = Reference.A1((int)(kv.Key >> 16), (int)(kv.Key & 0xFFFF)).Replace("$", "");
                    XElement c = new XElement("Cell", new XAttribute("Ref", a1));
                    if (kv.Value is double) { c.SetAttributeValue("Type", "Number"); c.Value = ((double)kv.Value).ToString("R", CultureInfo.InvariantCulture); }
                    else if (kv.Value is bool) { c.SetAttributeValue("Type", "Boolean"); c.Value = kv.Value.ToString(); }
                    else c.Value = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    s.Add(c);
                }
                root.Add(s);
            }
            foreach (Name n in wb.Names)
            {
                XElement e = new XElement("Name", new XAttribute("Name", n.ShortName), new XAttribute("RefersTo", n.RefersTo));
                if (n.Sheet != null) e.SetAttributeValue("Sheet", n.Sheet.Name);
                root.Add(e);
            }
            for (int i = 1; i <= wb.CustomXMLParts.Count; i++)
                root.Add(new XElement("CustomXMLPart", wb.CustomXMLParts[i].XML));
            new XDocument(root).Save(fullName);
        }
    }
}
