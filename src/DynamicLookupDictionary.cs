using System;
using System.Collections.Generic;
using System.Dynamic;
using Microsoft.Scripting.Hosting;
using IronPython.Runtime;
using Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    // This class encapsulates the Python variables that are within the scope, so that we can intercept variable checks that fail (e.g. where the variable isn't a PythonVariable, because it's a defined range)
    // Additionally, it intercepts assignments, so that we can prevent the user from reassigning something to a PythonVariable (which would cause the associated range to not be updated)
    class DynamicLookupDictionary : DynamicObject
    {
        private ScriptScope _baseScope;

        private Dictionary<string, Range> _definedSingleCellRanges;
        private PythonDictionary _listDataItems;
        private PythonDictionary _dictionaryDataItems;

        public DynamicLookupDictionary(ScriptScope baseScope, 
                                       Dictionary<string, Range> definedSingleCellRanges, 
                                       PythonDictionary listDataItems, 
                                       PythonDictionary dictionaryDataItems)
        {
            _baseScope = baseScope;
            _definedSingleCellRanges = definedSingleCellRanges;
            _listDataItems = listDataItems;
            _dictionaryDataItems = dictionaryDataItems;
        }

        /// <summary>
        /// User variables come first, so a Python variable hides a single-cell range of the same
        /// name.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder key, out object value)
        {
            // search for user variables
            if (_baseScope.TryGetVariable(key.Name, out value))
                return true;

            // then search single-cell ranges
            Range range;
            if (_definedSingleCellRanges.TryGetValue(key.Name, out range))
            {
                // Single-cell ranges are read live from the sheet on every access.
                value = range.Value2;
                return true;
            }

            // otherwise, fail.
            value = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder key, object value)
        {
            // is it in single celled ranges?
            Range range;
            if (_definedSingleCellRanges.TryGetValue(key.Name, out range))
            {
                // we re-assigned a value (and assigned the same value) to a range. We must update the original range.
                // but we must only do so if it was different.

                object oldValue = range.Value2;
                // Excel hands back numbers as double, so an int is widened first; otherwise 3
                // would never equal 3.0 and the cell would be rewritten every time.
                if (value is int)
                    value = (double)(int)value;

                // The cell is written only when the value actually changed.
                if (value == null ? oldValue != null : !value.Equals(oldValue))
                    range.Value2 = value;
                return true;
            }

            // is it a dictionary from Excel?
            object data;
            if (_dictionaryDataItems.TryGetValue(key.Name, out data))
            {
                IndexedRangeDictionary dictionary = (IndexedRangeDictionary)data;
                if (!(value is PythonDictionary))
                    throw new DataItemRuntimeException("SolverStudio Error: Data Item '" + key.Name + "' is a dictionary, and so can only be assigned new a value that is also a dictionary.");

                PythonDictionary newData = (PythonDictionary)value;
                // The new dictionary must be the same size, because keys cannot be added to a
                // sheet range.
                if (newData.Count != dictionary.Count)
                    throw new DataItemRuntimeException("SolverStudio Error: Data Item '" + key.Name + "' is a dictionary with " + dictionary.Count.ToString() + " items, and so cannot be assigned a new dictionary value with " + newData.Count.ToString() + " items.");

                // ok; we can do this.
                // we might as well iterate through each item the dictionary, so that any wrong dictionary values get detected early on, in a manner that's easier to explain to the user.

                foreach (KeyValuePair<object, object> kvp in newData)
                {
                    dictionary[kvp.Key] = kvp.Value;
                }

                // and that already has done a lot of our work for us.
                return true;
            }

            if (_listDataItems.TryGetValue(key.Name, out data))
            {
                throw new DataItemRuntimeException("SolverStudio Error: Data Item '" + key.Name + "' is a list, and so is read-only and cannot be assigned to.");
            }

            // and otherwise set it as a user value
            _baseScope.SetVariable(key.Name, value);
            return true;
        }

        // Python 3 deletes the name bound by "except ... as e" at the end of the handler.
        public override bool TryDeleteMember(DeleteMemberBinder key)
        {
            return _baseScope.RemoveVariable(key.Name);
        }

    }
}
