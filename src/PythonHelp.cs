using System.Collections.Generic;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using List = IronPython.Runtime.PythonList;
using System.Windows.Forms;


namespace SolverStudio
{
    public class PythonHelp
    {

        /// <summary>
        /// Flattens nested tuples into list, turning each int into a double, so (1, (2, 3)) becomes
        /// 1.0, 2.0, 3.0.
        /// </summary>
        private static void AddStandardisedTuple(List list, PythonTuple tuple)
        {
            for (int ii = 0; ii < tuple.Count; ii++)
            {
                object member = tuple[ii];
                if(member is int)
                    list.Add((double)(int)member);
                else if(member is PythonTuple)
                    AddStandardisedTuple(list, (PythonTuple)member);
                else
                    list.Add(member);
            }
        }


        /// <summary>
        /// Turns int keys, alone or inside tuples, into doubles so they match the numbers read from
        /// cells, which come back as doubles. Null is left as it is.
        /// </summary>
        public static void StandardiseKey(ref object key)
        {
            if (key == null) return;
            if (key is int) key = (double)(int)key;
            if (key is PythonTuple)
            {
                PythonTuple tuple = (PythonTuple)key;
                List list = new List();
                AddStandardisedTuple(list, tuple);
                key = new PythonTuple(list);
            }
        }

        /// <summary>
        /// Creates a new tuple which is the first object combined with the second object.
        /// If first is a tuple or list the second item is appended; if the second is a tuple or a list
        /// all of its items are combined.
        /// </summary>
        public static object Tupleise(object first, object second)
        {
            if (first == null)
            {
                if (second is List)
                    return new PythonTuple(second);
            
                return second;
            }

            if (second == null)
            {
                if (first is List)
                    return new PythonTuple(first);

                return first;
            }

            List combinedResult = new List();
            if(first is List || first is PythonTuple)
                combinedResult.extend(new PythonTuple(first));
            else
                combinedResult.append(first);

            if(second is List || second is PythonTuple)
                combinedResult.extend(new PythonTuple(second));
            else
                combinedResult.append(second);

            return new PythonTuple(combinedResult);
        }
    }
}
