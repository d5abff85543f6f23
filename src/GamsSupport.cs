using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using IronPython.Runtime;
using System.Reflection;
using Microsoft.Win32.SafeHandles;

using GAMS;

namespace SolverStudio
{
    public static class GamsSupport
    {

        /// <summary>
        /// Shared by every method here. OpenGDX replaces it and CloseGDX sets it to null, so only
        /// one file is open at a time and every other call assumes OpenGDX has already succeeded.
        /// </summary>
        private static gdxcs gdx; // The gdx object used in the class.

        /// <summary>
        /// Adds the library's text for its last error to the message, so the caller sees why the
        /// write was refused and not just that it failed.
        /// </summary>
        private static void ThrowGDXWriteError(string type, string name)
        {
            string str = string.Empty; // Return message
            gdx.gdxErrorStr(gdx.gdxGetLastError(), ref str);
            throw new DataItemRuntimeException("SolverStudio Error: Unable to write the " + type + ": " + name + ".\nGams Error: " + str);
        }

        private static void ThrowGDXReadError(string name)
        {
            string str = string.Empty; // Return message
            gdx.gdxErrorStr(gdx.gdxGetLastError(), ref str);
            throw new DataItemRuntimeException("SolverStudio Error: Unable to read the symbol: " + name + ".\nGams Error: " + str);
        }

        private static void ThrowIOError(string operation, string filepath = "")
        {
            string str = string.Empty; // Return message
            gdx.gdxErrorStr(gdx.gdxGetLastError(), ref str);
            if (filepath != "")
            {
                throw new DataItemRuntimeException("SolverStudio Error: Problem " + operation + " the GDX file.\nGams Error: " + str + "\nFile: " + filepath);
            }
            throw new DataItemRuntimeException("SolverStudio Error: Problem " + operation + " the GDX file.\nGams Error: " + str);
        }

        // Function to write a python list (pylist) to a GDX file as a Set
        public static void WriteSet(int PGX, string name, ManagedDataItems DataItems, string description = "")
        {
            // One value slot per record. A set stores only its keys, so the value written is
            // always 0.
            double[] Vals = new double[1]; // Values we need for GAMS (0 will do nicely)
            // Receives the symbol position from gdxFindSymbol and is not used otherwise.
            int symIndex = 0; // Symbol position in GDX file to be written
            IronPython.Runtime.PythonList pList;
            try
            {
                /* Create the symbol (set) with the number of elements */
                if (DataItems[name] is IronPython.Runtime.PythonList)
                {
                    pList = (IronPython.Runtime.PythonList)DataItems[name];
                    if (pList != null && pList.Count != 0)
                    {
                        /* GDX files throw an error when attempting to write a set with zero elements */
                        if (pList[0] is IronPython.Runtime.PythonTuple)
                        {
                            // A result of 0 means the name is not yet in the file, so the symbol
                            // header is written only once. If the name already exists, the records
                            // go straight after it.
                            if (gdx.gdxFindSymbol(name, ref symIndex) == 0)
                            {
                                // The set's dimension is taken from the first tuple, so every
                                // later tuple must have the same length.
                                if (gdx.gdxDataWriteStrStart(name, description, ((IronPython.Runtime.PythonTuple)pList[0]).Count, 0, 0) == 0)
                                {
                                    ThrowGDXWriteError("set", name); // Set
                                }
                            }
                            foreach (IronPython.Runtime.PythonTuple tpl in pList)
                            {
                                // Holds up to 20 index positions, the most a record can have.
                                // Unused slots stay null.
                                string[] pySet = new string[20];
                                if (tpl != null)
                                {
                                    for (int i = 0; i <= tpl.Count - 1; i++)
                                    {
                                        pySet[i] = Convert.ToString(tpl[i]);
                                    }

                                    //Check if Tuple is not all nulls/spaces/empty-strings
                                    if (pySet.TakeWhile(s => s != null && s != "").Count() != 0)
                                    {
                                        gdx.gdxDataWriteStr(pySet, Vals);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // If every item is None, the dimension is the list length; otherwise
                            // the set is one-dimensional with one item per record.
                            int tuples = (pList.count(null) == pList.__len__()) ? pList.__len__() : 1;
                            if (gdx.gdxFindSymbol(name, ref symIndex) == 0)
                            {
                                /* GDX files throw an error when attempting to write a set with zero elements */
                                if (gdx.gdxDataWriteStrStart(name, description, tuples, 0, 0) == 0)
                                {
                                    ThrowGDXWriteError("set", name); // Set
                                }
                            }
                            foreach (object it in pList)
                            {
                                string[] pySet = new string[20];
                                pySet[0] = Convert.ToString(it);
                                // Skips None items and empty strings, which convert to an empty
                                // first key.
                                if (pySet.TakeWhile(s => s != null && s != "").Count() != 0)
                                {
                                    gdx.gdxDataWriteStr(pySet, Vals);
                                }
                            }
                        }
                    }
                    else
                    {
                        /* GDX files throw an error when attempting to write a set with zero elements */
                        if (gdx.gdxFindSymbol(name, ref symIndex) == 0)
                        {
                            // A null or empty list still gets a one-dimensional set header with no
                            // records, so the symbol exists in the file.
                            if (gdx.gdxDataWriteStrStart(name, description, 1, 0, 0) == 0)
                            {
                                ThrowGDXWriteError("set", name);
                            }
                        }
                    }
                }
                else
                {
                    /* GDX files throw an error when attempting to write a set with zero elements */
                    if (gdx.gdxFindSymbol(name, ref symIndex) == 0)
                    {
                        if (gdx.gdxDataWriteStrStart(name, description, 1, 0, 0) == 0)
                        {
                            ThrowGDXWriteError("set", name);
                        }
                    }
                    // This branch treats any non-list item (a string, a number or null) as a single
                    // element.
                    string[] pySet = new string[] { Convert.ToString(DataItems[name]) };
                    if (DataItems[name] != null)
                    {
                        gdx.gdxDataWriteStr(pySet, Vals);
                    }
                }

                // Closes the symbol. Until this is called, no other symbol can be started.
                if (gdx.gdxDataWriteDone() == 0)
                {
                    ThrowGDXWriteError("set", name);
                }
            }
            catch
            {
                // Any failure above still closes the symbol so the file stays usable, then is
                // raised again (or the closing error, if closing also fails).
                if (gdx.gdxDataWriteDone() == 0)
                {
                    ThrowGDXWriteError("set", name);
                }
                throw;
            }
        }

        // Writes a parameter to GDX files
        public static void WriteParam(int PGX, string name, ManagedDataItems DataItems, string description = "")
        {
            int symIndex = 0;
            // True while the symbol header still has to be written. The header is written once,
            // using the dimension of the first key seen.
            bool first = false;
            IronPython.Runtime.PythonDictionary pyDict = new IronPython.Runtime.PythonDictionary();

            try
            {
                /* Create the symbol (set) with the number of elements */
                if (gdx.gdxFindSymbol(name, ref symIndex) == 0)
                {
                    first = true;
                }
                if (DataItems[name] is IronPython.Runtime.PythonDictionary)
                {
                    pyDict = (IronPython.Runtime.PythonDictionary)DataItems[name];
                    if (pyDict.Count == 0)
                    {
                        // An empty dictionary is written as a one-dimensional parameter with no
                        // records.
                        if (gdx.gdxDataWriteStrStart(name, description, 1, 1, 0) == 0)
                        {
                            ThrowGDXWriteError("parameter", name);
                        }
                    }
                    else
                    {

                        foreach (KeyValuePair<object, object> kvp in pyDict)
                        {
                            string[] pySet = new string[20];
                            // Each value is converted to double, so a value that cannot be
                            // converted aborts the parameter with the error, through the catch below.
                            double[] Vals = new double[1] { Convert.ToDouble(kvp.Value) };
                            if (kvp.Key is IronPython.Runtime.PythonTuple)
                            {
                                if (first)
                                {
                                    // The dimension comes from the first tuple key, so all keys
                                    // should be tuples of that length.
                                    if (gdx.gdxDataWriteStrStart(name, description, ((IronPython.Runtime.PythonTuple)kvp.Key).Count, 1, 0) == 0)
                                    {
                                        ThrowGDXWriteError("parameter", name);
                                    }
                                    first = false;
                                }

                                for (int i = 0; i <= ((IronPython.Runtime.PythonTuple)kvp.Key).Count - 1; i++)
                                {
                                    pySet[i] = Convert.ToString(((IronPython.Runtime.PythonTuple)(kvp.Key))[i]);
                                }

                                //Check if Tuple is not all nulls/spaces/empty-strings
                                if (pySet.TakeWhile(s => s != null && s != "").Count() != 0)
                                {
                                    gdx.gdxDataWriteStr(pySet, Vals);
                                }
                            }
                            else
                            {
                                if (first)
                                {
                                    if (gdx.gdxDataWriteStrStart(name, description, 1, 1, 0) == 0)
                                    {
                                        ThrowGDXWriteError("parameter", name);
                                    }
                                    first = false;
                                }

                                // A null key is skipped, but the header has already been written.
                                if (kvp.Key != null)
                                {
                                    pySet[0] = Convert.ToString(kvp.Key);
                                    gdx.gdxDataWriteStr(pySet, Vals);
                                }
                            }
                        }
                    }
                }
                else // Singleton - should get treated as a dimensionless parameter
                {
                    /* GDX files throw an error when attempting to write a symbol dims=0, but all values are null */
                    if (first)
                    {
                        // Dimension 0 makes the item a scalar parameter.
                        if (gdx.gdxDataWriteStrStart(name, description, 0, 1, 0) == 0)
                        {
                            ThrowGDXWriteError("parameter", name);
                        }
                        first = false;
                    }

                    if (DataItems[name] != null)
                    {
                        // A scalar record has no index positions, so the key array only has to
                        // exist.
                        string[] pySet = new string[1]; // Set dimension to 1 (disregards sub-indicies)
                        double[] Vals = new double[1] { Convert.ToDouble(DataItems[name]) };
                        gdx.gdxDataWriteStr(pySet, Vals);
                    }
                }

                if (gdx.gdxDataWriteDone() == 0)
                {
                    ThrowGDXWriteError("parameter", name);
                }
            }
            catch
            {
                if (gdx.gdxDataWriteDone() == 0)
                {
                    ThrowGDXWriteError("parameter", name);
                }
                throw;
            }
        }

        // Open the GDX file for reading | writing.
        public static int OpenGDX(string filepath, bool read = true, bool append = false)
        {
            String SystemDir = string.Empty;
            int ret = 0; // Return value
            int rc = 0;

            // The constructor reports a library load failure by putting text in SystemDir, so any
            // non-empty value means the library is unusable.
            gdx = new gdxcs(ref SystemDir); // Create a new instance of GDX object.
            
            // Report any library errors
            if (SystemDir != string.Empty)
            {
                throw new DataItemRuntimeException("SolverStudio Error: Could not load GDX library." + "\nGams Error: " + SystemDir);
            }

            /* Open the GDX file for appending, writing or reading and create a new instance of the GDX object */
            if (read == true)
            {
                gdx.gdxOpenRead(filepath, ref ret);
            }
            else
            {
                if (append == true)
                {
                    // When appending, existing symbols stay in the file, which is why the write
                    // methods check gdxFindSymbol before starting a symbol.
                    gdx.gdxOpenAppend(filepath, "SolverStudio", ref ret);
                } else {
                    gdx.gdxOpenWrite(filepath, "SolverStudio", ref ret);
                }
            }

            // A non-zero ret holds the library's error code for the open call.
            if (ret != 0)
            {
                // This throws, so the lines after it in this block are never reached.
                ThrowIOError("opening", filepath);
                /* Destroy instance of GDX until a file is opened successfully again */
                if (gdx != null) 
                {
                    gdx = null;
                }
            }

            // rc is never changed, so this always returns 0.
            return rc;
        }

        // Close GDX file free objects associated with it
        public static void CloseGDX(int PGX)
        {
            // Return codes
            int ret = 0;

            // Close the current instance
            ret = gdx.gdxClose();

            if(ret != 0)
            {
                // No file name is passed, so the message omits it.
                ThrowIOError("closing");
            }

            // Destroy an instance of GDX 
            gdx = null;
        }

        // Read a symbol from the GDX file and output the items read to the typeDict
        public static int ReadGDXSymbol(int PGX, string name, int level, ref ManagedDataItems resultDict)
        {
            // Variables we need
            string[] keys = new string[20];
            // Five slots hold one record's values: level, marginal, lower bound, upper bound and
            // scale. The level argument indexes into this array.
            double[] vals = new double[5];
            int fdim = 0;
            int symDim = 0;
            int symCount = 0;
            int uelCount = 0;

            int symType = 0;

            int curSymIdx = 0;

            object dblVal = null;
            int mapVal = 0;
            bool special = false;

            // gdxMapValue sets its code to 0 for undefined, 1 for NA, 2 for +infinity, 3 for
            // -infinity and 4 for EPS. Indexing with 4 - code picks the matching entry here; for
            // example, EPS (4) becomes 0 and +infinity (2) becomes 1e+100.
            object[] vs = { 0, -1e+100, 1e+100, "NA", "Undef" };

            try
            {
                // Reset the special values
                gdx.gdxResetSpecialValues();

                gdx.gdxSystemInfo(ref symCount, ref uelCount);

                // Find the symbol to be read
                for (int k = 1; k <= symCount; k++)
                {
                    string symName = string.Empty;

                    // The last argument receives the symbol's type. It is never used here.
                    gdx.gdxSymbolInfo(k, ref symName, ref symDim, ref symType);


                    if (symName == name)
                    {
                        // Open the symbol
                        if (gdx.gdxDataReadStrStart(k, ref curSymIdx) == 0)
                        {
                            ThrowGDXReadError(name);
                        }

                        // Loop over the batches of data
                        while (gdx.gdxDataReadStr(ref keys, ref vals, ref fdim) != 0)
                        {
                            /* Make sure we have a corresponding level for the variable, marginal or
                             * otherwise 
                             * */
                            if (level <= fdim)
                            {
                                dblVal = vals[level];
                                special = !(gdx.gdxMapValue((double)dblVal, ref mapVal) == 0);

                                if (special)
                                {
                                    dblVal = vs[4 - mapVal];
                                }

                                // Add the record / value to the dictionary
                                if (symDim > 0)
                                {
                                    // If we have only one value, it is a single key, add it to the python dictionary
                                    if (keys.TakeWhile(s => s != null).Count() == 1)
                                    {
                                        try
                                        {
                                            ((IronPython.Runtime.PythonDictionary)resultDict[name])[keys[0]] = dblVal;
                                        }
                                        catch
                                        {
                                            // assume is a number
                                            ((IronPython.Runtime.PythonDictionary)resultDict[name])[Convert.ToDouble(keys[0])] = dblVal;
                                        }
                                    }
                                    else
                                    {
                                        double number;
                                        // Add compound records to the python dictionary
                                        var keyList = new IronPython.Runtime.PythonList();
                                        // Keys that parse as doubles go into the tuple as numbers,
                                        // so a key like "3" matches the Python key 3.0.
                                        foreach (string s in keys.TakeWhile(s => s != null))
                                        {
                                            // Stick it in as a number / whole number if it is one
                                            if (double.TryParse(s, out number))
                                                keyList.Add(number);
                                            else
                                                keyList.Add(s);
                                        }
                                        var tup = new IronPython.Runtime.PythonTuple(keyList);

                                        ((IronPython.Runtime.PythonDictionary)resultDict[name])[tup] = dblVal;
                                    }

                                }
                                else
                                {
                                    // A scalar symbol replaces the whole entry with its single
                                    // value.
                                    resultDict[name] = dblVal;
                                }

                            }
                            else
                            {
                                throw new DataItemRuntimeException("SolverStudio Error: There is no matching marginal value for the variable: " + name);
                            }
                        }
                        if (gdx.gdxDataReadDone() == 0)
                        {
                            ThrowGDXReadError(name);
                        }
                    }
                }
            }
            catch
            {
                // Closes the read even after an error so the next symbol can be opened, then
                // raises the error again.
                if (gdx.gdxDataReadDone() == 0)
                {
                    ThrowGDXReadError(name);
                }
                throw;
            }

            return 0;
        }

        // Create an array to be returned to MS Excel,  and return (by reference as no PODs
        // are passed this way in .NET CLR.
        public static void BuildArray(int PGX, ref Dictionary<string, Array> MyDict, ref Dictionary<string, int[]> SizeDict, bool varOnly)
        {
            // Variables we need to get the data
            int symCount = 0;
            int uelCount = 0;

            int nr = 0;
            // Must be initialised because it is passed by ref.
            string sName = string.Empty; // Have to definitely initialise 
            int sDim = 0;
            // This receives the symbol's type: 0 for a set, 1 for a parameter, 2 for a variable, 3
            // for an equation.
            int sType = 0; // Symbol type

            string[] keys = new string[20];
            double[] vals = new double[5];

            //also declare a value for the number of items loaded to be passed by ref to GDX.
            int LoadedRec = 0;

            // Counters for the summary line written at the end.
            int nSet = 0, nPar = 0, nVar = 0, nEqu = 0;

            // Dictionary for special values            
            int ii = 0;

            object[] vs = { 0, -1e+100, 1e+100, "NA", "Undef" };
            
            gdx.gdxSystemInfo(ref symCount, ref uelCount);

            /* We should clear all special values to ensure that we are not carried
             * away from previous values we have mapped to
             * */
            gdx.gdxResetSpecialValues();

            Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("## Beginning GDX read.");

            for (int i = 1; i <= symCount; i++)
            {
                try
                {
                    // Each symbol is read in its own try, so one failure is logged and the loop
                    // moves on to the next symbol.
                    gdx.gdxSymbolInfo(i, ref sName, ref sDim, ref sType);
                    // This returns the record count in nr, which sizes the arrays below.
                    gdx.gdxDataReadStrStart(i, ref nr);

                    // Keeps each symbol within the worksheet's row limit of 1,048,576, with a
                    // margin. A symbol over the limit gets no SizeDict or MyDict entry but is
                    // still counted.
                    if (nr > 1048000)
                    {
                        Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\n\r\n## ERROR: The symbol " + sName + " has " + nr + " elements. SolverStudio cannot import items with more than 1048000 elements. If you wish to view this item, download a version of GAMS and open the GDX file in GAMSIDE.\r\n");
                        switch (sType)
                        {
                            case 0: nSet++; break;
                            case 1: nPar++; break;
                            case 2: nVar++; break;

                            default:
                                break;
                        }
                        // skip this loop, we haven't actually loaded  data
                        continue;
                    
                    }

                    // add the size of the item to the dictionary of symbols
                    int[] size = new int[] { sDim, nr, sType };
                    /* Build up the dictionary of sizes for the data to be imported */
                    SizeDict.Add(sName, size);

                    // clear the strings to stop carry-over
                    Array.Clear(keys, 0, 20);
                    Array.Clear(vals, 0, 5);

                    if (sType == 0 && !varOnly)
                    {
                        // One row per record and one column per index position. A set has no value
                        // column.
                        object[,] temp = new object[nr, sDim];

                        // read in the batches of data
                        int j = 0, k;
                        while (gdx.gdxDataReadStr(ref keys, ref vals, ref LoadedRec) != 0)
                        {
                            for (k = 0; k < sDim; k++)
                            {
                                // Only the first sDim key slots are copied. Slots left over from
                                // earlier records are cleared after each record.
                                temp[j, k] = CheckStr(keys[k]);
                            }
                            j++;
                            Array.Clear(keys, 0, 20);
                            Array.Clear(vals, 0, 5);
                        }

                        MyDict.Add(sName, temp);
                        nSet++;
                    }
                    else if (sType == 1 && !varOnly)
                    {
                        // The extra last column holds the parameter value, with special values
                        // replaced through vs.
                        object[,] temp = new object[nr, sDim + 1];
                        int j = 0, k = 0;

                        // read in the batches of data
                        while (gdx.gdxDataReadStr(ref keys, ref vals, ref LoadedRec) != 0)
                        {
                            for (k = 0; k < sDim; k++)
                            {
                                temp[j, k] = CheckStr(keys[k]);
                            }

                            if (gdx.gdxMapValue(vals[0], ref ii) != 0)
                            {
                                temp[j, sDim] = vs[4 - ii];
                            }
                            else
                            {
                                temp[j, sDim] = vals[0];
                            }

                            j++;
                            Array.Clear(keys, 0, 20);
                            Array.Clear(vals, 0, 5);
                        }
                        MyDict.Add(sName, temp);
                        nPar++;
                    }
                    else if (sType == 2 || sType == 3 & !varOnly)
                    {
                        // Records are split into blocks of at most 500000 rows. For example,
                        // 1,200,000 records give three blocks of 500000, 500000 and 200000 rows.
                        int nArray = 0, max = 500000;
                        int j;
                        int k = 0;

                        // With no records there is still one block, and it has 0 rows.
                        if (nr > 0) nArray = (int)Math.Ceiling((double)nr / max);
                        else nArray = 1;

                        object[] temp = new object[nArray];

                        for (j = 0; j < nArray - 1; j++)
                        {
                            // Each row holds the index columns, then level, marginal, lower bound
                            // and upper bound.
                            object[,] biTemp = new object[max, sDim + 4];
                            temp[j] = biTemp;
                        }
                        object[,] lastTemp = new object[nr - (nArray - 1) * max, sDim + 4];
                        temp[nArray - 1] = lastTemp;

                        int ntmp; int nTot = 0;
                        // Loop over the batches of data
                        while (gdx.gdxDataReadStr(ref keys, ref vals, ref LoadedRec) != 0)
                        {

                            // nTot counts the records read so far. Record 750000 goes to block 1,
                            // row 250000.
                            j = (int)Math.Floor((double)nTot / max);
                            ntmp = nTot % max;

                            for (k = 0; k < sDim; k++)
                            {
                                ((object[,])temp[j])[ntmp, k] = CheckStr(keys[k]);
                            }

                            // write in level, maginal, lower and upper bounds
                            for (k = 0; k < 4; k++)
                            {
                                if (gdx.gdxMapValue(vals[k], ref ii) != 0)
                                {
                                    ((object[,])temp[j])[ntmp, sDim + k] = vs[4 - ii];
                                }
                                else
                                {
                                    ((object[,])temp[j])[ntmp, sDim + k] = vals[k];
                                }
                            }
                            nTot++;

                            Array.Clear(keys, 0, 20);
                            Array.Clear(vals, 0, 5);
                        }

                        MyDict.Add(sName, temp);
                        if (sType == 2) nVar++; else nEqu++;
                    }
                }
                catch
                {
                    Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\nERROR: Unable to read the Symbol: " + sName + " from the GDX file.");
                }
            }

            Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\n## Read : " + nSet + " sets.\r\n## Read : " + nPar + " parameters.\r\n## Read : " + nVar + " variables.\r\n## Read : " + nEqu + " equations.");
        }

        private static object CheckStr(object inVal)
        {
            // Every non-null key is a string, so each one gets the prefix below.
            if (inVal.GetType() == typeof(string))
            {
                // A leading apostrophe makes Excel keep the key as text, so a key like "001" does
                // not become a number.
                return "'" + inVal;
            }
            else
            {
                return inVal;
            }
        }

        // Import Variables and Equations to a worksheet...
        private static void CopyData(Dictionary<string, int[]> sizeDict, Dictionary<string, Array> myDict, Worksheet mySheet, bool group)
        {
            Range theCell = null;
            string sName = string.Empty;
            int dim, numRows;
            int sType = 0;
            // nextCol is the column offset of the current block of output. Rows restart at 1 each
            // time a new block starts.
            int nextRow = 1; int nextCol = 0;
            // lastCol holds the rightmost column used so far. A new block starts two columns to the
            // right of it.
            int lastCol = 0;
            int nset = 0, npar = 0, nvar = 0, nequ = 0;
            object missing = Type.Missing;
            // The new sheet's name as the references below need it: quoted, each apostrophe doubled.
            string quotedSheetName = "'" + mySheet.Name.Replace("'", "''") + "'";

            string[] vsOut = { "Level", "Marginal", "Lower", "Upper" }; 

            Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\n## Beginning Data load.");

            // Loop over the symbols in a GDX file
            foreach (KeyValuePair<string, Array> entry in myDict)
            {
                try
                {
                    sName = entry.Key;
                    numRows = sizeDict[sName][1];
                    dim = sizeDict[sName][0];
                    sType = sizeDict[sName][2];

                    // We need to wrap back down to the top and begin a new collection of worksheets if this entry would go over 1,048,576 rows
                    if (nextRow + numRows > 1048000)
                    {
                        nextCol = lastCol + 3;
                        nextRow = 1;
                        // If we have already grouped the items, ungroup them to avoid errors for now...
                        if (group)
                        {
                            group = false;
                            mySheet.Rows.Ungroup();
                            Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\n\r\n## ERROR: Unable to group items.\r\n");
                        }
                    }

                    // The symbol name goes in the first row, above its data.
                    mySheet.Cells[nextRow, 1 + nextCol].Value2 = sName;

                    if (sType == 2 || sType == 3)
                    {
                        // Variables and equations get an extra header row naming the four value
                        // columns.
                        nextRow++;
                        // Header row for variables and equations
                        theCell = mySheet.Range[mySheet.Cells[nextRow, dim + 1 + nextCol], mySheet.Cells[nextRow, dim + 4 + nextCol]];
                        theCell.Value2 = vsOut;
                    }

                    nextRow++;

                    // Use the size dictionary to determine the output ranges
                    if (sType < 2)
                    {
                        // The width is dim + sType, which gives dim columns for a set and dim + 1
                        // for a parameter.
                        theCell = mySheet.Range[mySheet.Cells[nextRow, 1 + nextCol], mySheet.Cells[numRows + nextRow - 1, dim + sType + nextCol]];
                        theCell.Value2 = entry.Value;
                    }
                    else
                    {
                        int endr = 0;
                        // Variables and equations are stored as blocks, which are written one
                        // below another.
                        foreach (Array narr in entry.Value)
                        {
                            int numrowsTmp = narr.GetUpperBound(0) + 1;

                            theCell = mySheet.Range[mySheet.Cells[endr + nextRow, 1 + nextCol], mySheet.Cells[endr + numrowsTmp + nextRow - 1, dim + 4 + nextCol]];
                            theCell.Value2 = narr;

                            endr += numrowsTmp;
                        }

                    }

                    // Add name here and range / reference to a name... 
                    if (sName.ToLower() == "r" || sName.ToLower() == "c" || sName.ToLower() == "rc" || sName.ToLower() == "cr")
                    {
                        sName += ".";
                    }


                    /* Tidy cases of sets with dimension 0 */
                    if (numRows == 0)
                    {
                        numRows = 1;
                    }

                    if (sType == 0)
                    {
                        // For a set, the name covers all of its columns, and a ".dirn" name is
                        // added with the value "Row".
                        mySheet.Names.Add(sName, theCell, true, missing, missing, missing, missing, missing, missing, missing, missing);
                        mySheet.Names.Add(sName + ".dirn", missing, false, missing, missing, missing, missing, missing, missing, "=\"Row\"", missing);
                        nset++;
                    }
                    else if (sType == 1)
                    {
                        // For a parameter, the name covers only its value column, as an R1C1
                        // reference. The index columns get the ".rowindex" name instead.
                        mySheet.Names.Add(sName, missing, true, missing, missing, missing, missing, missing, missing, "=" + quotedSheetName + "!R" + Convert.ToString(nextRow) + "C" + Convert.ToString(nextCol + dim + 1) + ":R" + Convert.ToString(nextRow + numRows - 1) + "C" + Convert.ToString(nextCol + dim + sType), missing);

                        if (dim > 0)
                        {
                            mySheet.Names.Add(sName + ".rowindex", missing, false, missing, missing, missing, missing, missing, missing, "=" + quotedSheetName + "!R" + Convert.ToString(nextRow) + "C" + Convert.ToString(nextCol + 1) + ":R" + Convert.ToString(nextRow + numRows - 1) + "C" + Convert.ToString(nextCol + dim), missing);
                            mySheet.Names.Add(sName + ".rowindex.dirn", missing, false, missing, missing, missing, missing, missing, missing, "=\"Row\"", missing);
                        }
                        npar++;
                    }
                    else if (sType == 2 || sType == 3)
                    {
                        // The name covers the four value columns: level, marginal, lower bound and
                        // upper bound.
                        mySheet.Names.Add(sName, missing, true, missing, missing, missing, missing, missing, missing, "=" + quotedSheetName + "!R" + Convert.ToString(nextRow) + "C" + Convert.ToString(nextCol + dim + 1) + ":R" + Convert.ToString(nextRow + numRows - 1) + "C" + Convert.ToString(nextCol + dim + 4), missing);

                        if (dim > 0)
                        {
                            mySheet.Names.Add(sName + ".rowindex", missing, false, missing, missing, missing, missing, missing, missing, "=" + quotedSheetName + "!R" + Convert.ToString(nextRow) + "C" + Convert.ToString(nextCol + 1) + ":R" + Convert.ToString(nextRow + numRows - 1) + "C" + Convert.ToString(nextCol + dim), missing);
                            mySheet.Names.Add(sName + ".rowindex.dirn", missing, false, missing, missing, missing, missing, missing, missing, "=\"Row\"", missing);
                        }
                        if (sType == 2) nvar++; else nequ++;
                    }

                    // Indent lists
                    if (group)
                    {
                        // sType / 2 is 1 for variables and equations, so their header row is
                        // included in the group. For sets and parameters it is 0.
                        mySheet.Rows.get__Default(Convert.ToString(nextRow - sType / 2) + ":" +
                                 Convert.ToString(nextRow + numRows - 1), Type.Missing).Group();
                    }

                    // Add a padding row
                    nextRow = nextRow + numRows + 1;

                    // This tracks the rightmost column used. Variables and equations use dim + 4
                    // columns, but this records dim + sType.
                    if (dim + sType + nextCol > lastCol)
                    {
                        lastCol = dim + sType + nextCol;
                    }
                }

                // Try to carry on processing...
                catch
                {
                    Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\nERROR: Unable to load the Symbol: " + sName);
                }
            }

            // Show the defaults in the collapsed worksheets
            if (group)
            {
                // Collapses every group so that only the symbol names show.
                mySheet.Outline.ShowLevels(1, Type.Missing);
            }

            Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("\r\n## Added : " + nset + " sets to the Data Items Editor.\r\n## Added : " + npar + " parameters to the Data Items Editor.\r\n## Added : " + nvar + " variables to the Data Items Editor.\r\n## Added : " + nequ + " equations to the Data Items Editor.\r\n\r\n## Finished GDX import.\r\n");
        }

        // Import into excel sheet
        public static void ImportGDX(int PGX, string filepath, bool VarOnly, bool Group)
        {
            String regex = string.Empty;
            System.Text.RegularExpressions.Match m = null;
            Globals.ThisAddIn.ActiveTaskPaneControl.OutputTextBox.Clear();

            Workbook sheetbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            Worksheet Sheet = null;

            try
            {
                // The new sheet goes before the active one. If there is no open workbook, the
                // import stops.
                Sheet = (Worksheet)sheetbook.Worksheets.Add(sheetbook.ActiveSheet);
            }
            catch
            {
                Globals.ThisAddIn.ActiveTaskPaneControl.AppendToOutput("## ERROR: No Active Sheet");
                return;
            }

            // Group 1 captures the file name without its folder or its .gdx extension. If there is
            // no match, the name is empty.
            regex = @".*[\\/](.+)\.gdx";

            // File name without path
            string addstr = string.Empty;
            int iter = 0;
            string sheetname = string.Empty;

            m = System.Text.RegularExpressions.Regex.Match(filepath, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            addstr = Convert.ToString(m.Groups[1]);

            // Characters a sheet name cannot hold, or start with, become "_".
            addstr = Regex.Replace(addstr, @"[:\\/?*\[\]]|^'", "_");

            // Sheet names have a maximum length of 31, leave room for a " (n)" suffix.
            if (addstr.Length > 25) {
                addstr = addstr.Substring(0, 25);
            }
            sheetname = addstr;
            
            // Excel refuses names that are taken, so " (1)", " (2)" and so on are tried until one
            // is accepted.
            while (true)
            {
                try
                {
                    Sheet.Name = sheetname;
                    break;
                }
                catch
                {
                    iter++;
                    sheetname = addstr + " (" + Convert.ToString(iter) + ")";
                }
            }

            Dictionary<string, Array> tArray = new Dictionary<string, Array>();
            Dictionary<string, int[]> sizeDict = new Dictionary<string, int[]>();

            // BuildArray reads from the file that is already open, so OpenGDX must have been
            // called before ImportGDX.
            BuildArray(PGX, ref tArray, ref sizeDict, VarOnly);
            CopyData(sizeDict, tArray, Sheet, Group);
            Globals.ThisAddIn.ActiveTaskPane.Visible = true;
        }       
    }
}
