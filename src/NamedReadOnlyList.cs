/*
 * A Python list that carries a name and its source Excel range. Reads by integer or slice go to
 * the base list, and any error is rethrown as a DataItemRuntimeException naming the item and
 * index. Assignment through either indexer always throws. The constructor adds no items, so the
 * contents come from other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using List = IronPython.Runtime.PythonList;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    public class NamedReadOnlyList : List
    {
        protected string _name;
        private Excel.Range _range;

        public NamedReadOnlyList(Excel.Range range, string name)
        {
            _name = name;
            _range = range;
        }

        public override object this[Slice key]
        {
            get
            {
                try
                {
                    // The base list resolves the slice, so the result is a list of existing items.
                    return base[key];
                }
                catch (Exception error)
                {
                    // The original error's message is kept, but its exception type is not.
                    throw new DataItemRuntimeException("SolverStudio Error: An error occurred when accessing the data item '" + _name + "' with index '" + key.ToString() + "'. The error is: " + error.Message);
                }
            }
            set
            {
                // Thrown before the key is examined, so no slice assignment reaches the list.
                throw new DataItemRuntimeException("SolverStudio Error: The " + _name + " is read-only and cannot be changed from Python.");
            }
        }

        public override object this[int key]
        {
            get
            {
                try
                {
                    return base[key];
                }
                catch (Exception error)
                {
                    throw new DataItemRuntimeException("SolverStudio Error: An error occurred when accessing the data item '" + _name + "' with index '" + key.ToString() + "'. The error is: " + error.Message);
                }
            }
            set
            {
                // Even an index that is in range is refused.
                throw new DataItemRuntimeException("SolverStudio Error: The " + _name + " is read-only and cannot be changed from Python.");
            }
        }


        public Excel.Range Range
        {
            get { return _range; }
        }
    }
}
