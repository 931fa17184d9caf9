/*
 * Small helpers for comma-separated text and object arrays. They split a CSV into strings or ints,
 * drop duplicates while keeping the order in which items first appear, and join objects back into
 * one delimited string.
 */
using System;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Services.Assistant
{
    public static class ListUtil
    {


        public static int[] GetCSVInts(string CSVOfInts)
        {
            string[] items = GetCSVStrings(CSVOfInts);
            List<int> ints = new List<int>();

            foreach (string item in items)
            {
                // Items that int.Parse rejects (blank, non-numeric or out of range) are dropped
                // silently, so "1,x,,3" gives {1, 3}.
                try
                {
                    ints.Add(int.Parse(item));
                }
                catch { }
            }

            return ints.ToArray();
        }

        public static string[] GetCSVStrings(string CSVOfStrings)
        {
            // There is no trimming or quote handling here, so "a, b" gives "a" and " b"; a null
            // input throws.
            return CSVOfStrings.Split(new char[] { ',' });
        }



        /// <summary>
        /// deDupe Generic List
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static System.Collections.ArrayList DeDupeList(object[] list)
        {

            System.Collections.ArrayList result = new System.Collections.ArrayList();

            foreach (object o in list)
            {

                // Contains compares with Equals, so boxed values that are equal count as
                // duplicates. Each check scans the whole result, so time grows with the square of
                // the input length.
                if (!result.Contains(o))
                    result.Add(o);
            
            }

            return result;

        }



        public static string GetArrayAsCSV(object[] list, string seperator)
        {

            string result = "";
            bool first = true;

            foreach (object o in list)
            {

                // The separator goes before every item but the first, so {1,2,3} with ", " gives
                // "1, 2, 3", and an empty array gives "".
                if (!first) result += seperator;
                first = false;

                result += o.ToString();

            }

            return result;
        
        }


    }
}
