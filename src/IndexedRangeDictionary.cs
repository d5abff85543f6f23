/*
 * Base for Python dictionaries backed by Excel ranges: it stores the item's name, its ranges and
 * options, and routes Python reads and writes through the overridden indexer. Reads standardise
 * the key and handle a missing key according to BadIndexOptions. Writes are allowed only for
 * existing keys and for values that standardiseValue accepts. They change state only when the
 * value differs, then either set _dirty for a later WriteBack or call WriteToSheet at once.
 * Subclasses fill the entries through AddToBaseDictionary, which skips those checks, and override
 * WriteToSheet, standardiseValue and WriteBack, whose base versions throw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using IronPython.Runtime;

namespace SolverStudio
{
    public class IndexedRangeDictionary : PythonDictionary
    {
        protected Range _dataRange;
        protected Range _rowRange;
        protected Range _colRange;
        protected string _name;

        /// <summary>
        /// Maps each key to its cell for immediate writes. Subclasses fill it only when delayed
        /// writes are off.
        /// </summary>
        protected Dictionary<Object, Range> _dictCells = new Dictionary<object, Range>();
        protected object _badIndexValue;

        protected BadIndexOptions _badIndexOption;
        protected bool? _rowIndexInColumns;
        protected bool? _colIndexInColumns;

        protected bool _readOnly;
        /// <summary>
        /// Set by the indexer setter when a value changes under delayed writes. Subclass WriteBack
        /// methods clear it.
        /// </summary>
        protected bool _dirty;
        /// <summary>
        /// True by default: assignments only update the dictionary and set _dirty, and the sheet
        /// changes when WriteBack runs.
        /// </summary>
        protected bool _useDelayedWrite = true;

        /// <summary>
        /// Decides whether the row index value or the column index value comes first in a combined
        /// key.
        /// </summary>
        protected bool _rowIndexIsFirstIndex;

        public IndexedRangeDictionary(string name, Range dataRange, 
                                      Range rowRange, bool? rowIndexInColumns, 
                                      Range colRange, bool? colIndexInColumns, 
                                      bool rowIndexIsFirstIndex, 
                                      BadIndexOptions badIndexOption, object badIndexValue)
        {
            _name = name;
            _badIndexOption = badIndexOption;
            _badIndexValue = badIndexValue;
            _rowIndexIsFirstIndex = rowIndexIsFirstIndex;
            _dirty = false;

            _dataRange = dataRange;
            _rowRange = rowRange;
            _colRange = colRange;
            _rowIndexInColumns = rowIndexInColumns;
            _colIndexInColumns = colIndexInColumns;
        }

        public Dictionary<Object, Range> IndexedCells
        {
            get { return _dictCells; }
        }

        public Range Range
        {
            get { return _dataRange; }
        }

        public object BadIndexValue
        {
            get { return _badIndexValue; }
        }

        public BadIndexOptions BadIndexOption
        {
            get { return _badIndexOption; }
        }

        /// <summary>
        /// Writes through the PythonDictionary indexer, so the read-only, existing-key and
        /// value-type checks in the overridden setter are skipped. This lets subclasses create
        /// entries while building.
        /// </summary>
        public void AddToBaseDictionary(object key, object value)
        {
            base[key] = value;
        }

        public bool BaseDictionaryTryGetValue(object key, out object value)
        {
            return base.TryGetValue(key, out value);
        }

        /// <summary>
        /// Looks up through the base class, so a missing key returns false instead of going through
        /// the bad-index handling in the indexer getter.
        /// </summary>
        public bool BaseDictionaryKeyExists(object key)
        {
            object value;
            return base.TryGetValue(key, out value);
        }

        public bool BaseDictionaryTryGet(object key, out object value)
        {
            return base.TryGetValue(key, out value);
        }

        /// <summary>
        /// Chooses what the indexer getter does for an unknown key: raise an error, return
        /// _badIndexValue, or return None.
        /// </summary>
        public enum BadIndexOptions
        {
            ThrowError = 1,
            ReturnUserValue = 2,
            ReturnPythonNone = 3
        };

        public override object this[object key]
        {
            get
            {
                // The key is passed by reference, so the lookup and any error message below use
                // the standardised key.
                SolverStudio.PythonHelp.StandardiseKey(ref key);
                try
                {
                    return base[key];
                }
                catch (KeyNotFoundException)
                {
                    switch (_badIndexOption)
                    {
                        case BadIndexOptions.ThrowError:
                            throw new DataItemRuntimeException("SolverStudio Error: There is no entry with index '" + key.ToString() + "' for the data item '" + _name + "'.");
                        case BadIndexOptions.ReturnUserValue:
                            return _badIndexValue;
                        case BadIndexOptions.ReturnPythonNone:
                            return null;
                        default:
                            throw new DataItemRuntimeException("SolverStudio Internal Error: Unrecognised option specified for handling unrecognised indices for the data item '" + _name + "'.");
                    }
                }
                catch (Exception e)
                {
                    throw new DataItemRuntimeException("SolverStudio Error: An error occurred when accessing the data item '" + _name + "' with index '" + key.ToString() + "'. The error is: " + e.Message);
                }
            }

            set
            {
                // Read-only items reject every assignment before the key is even examined.
                if (_readOnly)
                    throw new DataItemRuntimeException("SolverStudio Error: The data item '" + _name + "' is read-only and cannot be changed from Python.");

                SolverStudio.PythonHelp.StandardiseKey(ref key);
                object oldValue;
                // Only keys that already exist can be assigned, because each key stands for a
                // fixed position in the sheet.
                if (!this.TryGetValue(key, out oldValue))
                    throw new DataItemRuntimeException("SolverStudio Error: Creating a new key '" + key.ToString() + "' for the data item '" + _name + "' is not permitted; new keys cannot be created for Excel ranges.");

                // standardiseValue may replace the value through ref before the comparison below.
                // A false result rejects the value, with a separate message for null.
                if (!standardiseValue(ref value))
                {
                    if (value == null)
                        throw new DataItemRuntimeException("SolverStudio Error: Assigning the null value to the key '" + key.ToString() + "' in data item '" + _name + "' is not permitted.");
                    else
                        throw new DataItemRuntimeException("SolverStudio Error: Assigning the value '" + value.ToString() + "' to the key '" + key.ToString() + "' in data item '" + _name + "' is not permitted because the new value is of type '" + value.GetType().ToString() + "', which cannot be stored in a cell.");
                }

                // Assigning an equal value, such as 5.0 over 5.0, changes nothing and does not set
                // _dirty.
                if (value == null ? oldValue != null : !value.Equals(oldValue))
                {
                    base[key] = value;
                    if (_useDelayedWrite)
                    {
                        _dirty = true;
                    }
                    else
                    {
                        WriteToSheet(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Used only when delayed writes are off. Subclasses must override it.
        /// </summary>
        protected virtual void WriteToSheet(object key, object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Default rule: only null, string, double and int can be stored in a cell.
        /// </summary>
        protected virtual bool standardiseValue(ref object value)
        {
            return value == null || value is string || value is double || value is int;
        }

        /// <summary>
        /// Subclasses must override this to copy changed values back into the sheet.
        /// </summary>
        public virtual void WriteBack()
        {
            throw new NotImplementedException("IndexedRangeDictionary.WriteBack should be overridden.");
        }

    }
}
