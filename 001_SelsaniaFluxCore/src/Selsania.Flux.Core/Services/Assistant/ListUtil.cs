using System;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Services.Assistant
{
    public static class ListUtil
    {


        public static int[] GetCSVInts(string CSVOfInts)
        {
            string[] csv_sa = GetCSVStrings(CSVOfInts);
            List<int> ints = new List<int>();
            int i;

            foreach (string item in csv_sa)
            {
                try
                {
                    i = int.Parse(item);
                    ints.Add(i);
                }
                catch { }
            }

            return ints.ToArray();
        }

        public static string[] GetCSVStrings(string CSVOfInts)
        {
            string[] csv_sa = CSVOfInts.Split(new char[] { ',' });
            return csv_sa;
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

                if (!first) result += seperator;
                first = false;

                result += o.ToString();

            }

            return result;
        
        }


    }
}
