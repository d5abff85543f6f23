// STAND-IN for the GAMS GDX library (GAMS.gdxcs): a GDX file of the stand-in is its own plain XML.
//   <gdx producer="SolverStudio">
//     <symbol name="p" dim="2" type="1" text="">          (type 0 set, 1 parameter, 2 variable, 3 equation)
//       <record level="3.5" marginal="0" lower="0" upper="0" scale="0"><key>a</key><key>x</key></record>
//     </symbol>
//   </gdx>
// Records keep the order written. Special values, as gdxMapValue gives their codes: 0 undefined = NaN,
// 1 NA = double.MaxValue, 2 +inf = +Infinity, 3 -inf = -Infinity, 4 EPS = double.Epsilon.
// Error codes (gdxGetLastError, gdxErrorStr) are the indexes of ErrorTexts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GAMS
{
    /// <summary>
    /// One GDX file: opened for reading, or for writing (or appending) where the symbols are kept
    /// in memory and saved when the file is closed.
    /// </summary>
    public class gdxcs
    {
        private static readonly string[] ValueNames = { "level", "marginal", "lower", "upper", "scale" };
        private static readonly string[] ErrorTexts = { "No error", "File not found", "File is not a GDX file or cannot be read",
            "File cannot be written", "Symbol name already written", "Record dimension differs from the symbol's",
            "No symbol is being written or read", "File is not open for writing", "No symbol with that number" };

        private XElement _root;
        private FileStream _file;
        private XElement _writing;
        private IEnumerator<XElement> _reading;
        private int _lastError;
        private double[] _specialValues;

        /// <summary>msg receives the reason the library could not be loaded; the stand-in always loads.</summary>
        public gdxcs(ref string msg)
        {
            gdxResetSpecialValues();
        }

        private List<XElement> Symbols
        {
            get { return _root.Elements("symbol").ToList(); }
        }

        private int Refuse(int error)
        {
            _lastError = error;
            return 0;
        }

        public int gdxErrorStr(int n, ref string s)
        {
            if (n < 0 || n >= ErrorTexts.Length)
            {
                return 0;
            }
            s = ErrorTexts[n];
            return 1;
        }

        /// <summary>The code of the last error, which is then cleared.</summary>
        public int gdxGetLastError()
        {
            int n = _lastError;
            _lastError = 0;
            return n;
        }

        /// <summary>Non-zero (the symbol's 1-based number, also put in index) when the name was written or read.</summary>
        public int gdxFindSymbol(string name, ref int index)
        {
            index = Symbols.FindIndex(s => (string)s.Attribute("name") == name) + 1;
            return index;
        }

        public int gdxDataWriteStrStart(string name, string text, int dim, int typ, int userInfo)
        {
            int index = 0;
            if (_file == null)
            {
                return Refuse(7);
            }
            if (gdxFindSymbol(name, ref index) != 0)
            {
                return Refuse(4);
            }
            _writing = new XElement("symbol", new XAttribute("name", name), new XAttribute("dim", dim), new XAttribute("type", typ), new XAttribute("text", text));
            _root.Add(_writing);
            return 1;
        }

        /// <summary>Adds a record to the symbol started; its keys are those before the first null, as many as the symbol's dimension.</summary>
        public int gdxDataWriteStr(string[] keys, double[] values)
        {
            if (_writing == null)
            {
                return Refuse(6);
            }
            string[] used = keys.TakeWhile(k => k != null).ToArray();
            if (used.Length != (int)_writing.Attribute("dim"))
            {
                return Refuse(5);
            }
            _writing.Add(new XElement("record",
                ValueNames.Select((n, i) => new XAttribute(n, (i < values.Length ? values[i] : 0).ToString("R", CultureInfo.InvariantCulture))),
                used.Select(k => new XElement("key", k))));
            return 1;
        }

        public int gdxDataWriteDone()
        {
            if (_writing == null)
            {
                return Refuse(6);
            }
            _writing = null;
            return 1;
        }

        /// <summary>Non-zero when the file is read; otherwise errNr holds the error.</summary>
        public int gdxOpenRead(string fileName, ref int errNr)
        {
            try
            {
                _root = XDocument.Load(fileName).Root;
            }
            catch (Exception)
            {
            }
            errNr = _root != null && _root.Name == "gdx" ? 0 : File.Exists(fileName) ? 2 : 1;
            return errNr == 0 ? 1 : Refuse(errNr);
        }

        /// <summary>Non-zero when the file is created (replacing any file there); otherwise errNr holds the error.</summary>
        public int gdxOpenWrite(string fileName, string producer, ref int errNr)
        {
            _root = new XElement("gdx", new XAttribute("producer", producer));
            try
            {
                _file = new FileStream(fileName, FileMode.Create);
            }
            catch (Exception)
            {
            }
            errNr = _file == null ? 3 : 0;
            return errNr == 0 ? 1 : Refuse(errNr);
        }

        /// <summary>As gdxOpenWrite, keeping the symbols of a file already there.</summary>
        public int gdxOpenAppend(string fileName, string producer, ref int errNr)
        {
            XElement old = null;
            if (File.Exists(fileName))
            {
                if (gdxOpenRead(fileName, ref errNr) == 0)
                {
                    return 0;
                }
                old = _root;
            }
            int ok = gdxOpenWrite(fileName, producer, ref errNr);
            _root.Add(old?.Elements());
            return ok;
        }

        /// <summary>Saves a file opened for writing; 0 when done, otherwise the error.</summary>
        public int gdxClose()
        {
            int error = 0;
            if (_file != null)
            {
                try
                {
                    new XDocument(_root).Save(_file);
                }
                catch (IOException)
                {
                    _lastError = error = 3;
                }
                _file.Dispose();
                _file = null;
            }
            return error;
        }

        public int gdxResetSpecialValues()
        {
            _specialValues = new[] { double.NaN, double.MaxValue, double.PositiveInfinity, double.NegativeInfinity, double.Epsilon };
            return 1;
        }

        /// <summary>uelCount receives the number of distinct keys.</summary>
        public int gdxSystemInfo(ref int symCount, ref int uelCount)
        {
            symCount = Symbols.Count;
            uelCount = _root.Descendants("key").Select(k => k.Value).Distinct().Count();
            return 1;
        }

        /// <summary>The symbol with 1-based number symNr.</summary>
        public int gdxSymbolInfo(int symNr, ref string name, ref int dim, ref int typ)
        {
            if (symNr < 1 || symNr > Symbols.Count)
            {
                return Refuse(8);
            }
            XElement s = Symbols[symNr - 1];
            name = (string)s.Attribute("name");
            dim = (int)s.Attribute("dim");
            typ = (int)s.Attribute("type");
            return 1;
        }

        /// <summary>Starts reading the records of symbol symNr (1-based); nrRecs receives their count.</summary>
        public int gdxDataReadStrStart(int symNr, ref int nrRecs)
        {
            if (symNr < 1 || symNr > Symbols.Count)
            {
                return Refuse(8);
            }
            List<XElement> records = Symbols[symNr - 1].Elements("record").ToList();
            nrRecs = records.Count;
            _reading = records.GetEnumerator();
            return 1;
        }

        /// <summary>
        /// Puts the next record's keys and five values into the arrays given; lastValue receives the index of
        /// the last value the symbol's type holds (0, the level, for sets and parameters). 0 after the last record.
        /// </summary>
        public int gdxDataReadStr(ref string[] keys, ref double[] values, ref int lastValue)
        {
            if (_reading == null || !_reading.MoveNext())
            {
                return 0;
            }
            XElement r = _reading.Current;
            r.Elements("key").Select(k => k.Value).ToArray().CopyTo(keys, 0);
            for (int i = 0; i < ValueNames.Length; i++)
            {
                values[i] = double.Parse((string)r.Attribute(ValueNames[i]), CultureInfo.InvariantCulture);
            }
            lastValue = (int)r.Parent.Attribute("type") < 2 ? 0 : ValueNames.Length - 1;
            return 1;
        }

        public int gdxDataReadDone()
        {
            if (_reading == null)
            {
                return Refuse(6);
            }
            _reading = null;
            return 1;
        }

        /// <summary>Non-zero when d is a special value; sv receives its code.</summary>
        public int gdxMapValue(double d, ref int sv)
        {
            sv = Array.IndexOf(_specialValues, d);
            return sv < 0 ? 0 : 1;
        }
    }
}
