using System;
using System.IO;

namespace LanleTor
{
    public class CSVFileReaderAndWriter
    {
        public CSVFileReaderAndWriter()
        {

        }

        /// <summary>
        /// Reads CSV file of floats and xcorrelations to a float array
        /// </summary>
        /// <param name="filePath">file path that is read from</param>
        /// <param name="numberArray">an empty float array, has to be as big as the data that is read</param>
        /// <param name="vectorTrigger">bool value, false if values are stored to the array, true if they
        /// are only counted</param>
        /// <returns>Number of float values counted.</returns>
        public int readCSVFileToArray(string filePath, float[] numberArray, Boolean vectorTrigger = false)
        {
            // A missing file throws here before anything is counted or stored.
            TextReader tr = new StreamReader(filePath);
            string text;
            string[] bits;
            int l = 0;
            while ((text = tr.ReadLine()) != null)
            {
                bits = text.Split(',');
                for (int j = 0; j < bits.Length; j++)
                {
                    float xCorrelationMax = 0.0f;
                    try
                    {
                        // Parsing uses the current culture, so the decimal separator depends on
                        // system settings.
                        xCorrelationMax = float.Parse(bits[j]);
                        if (!vectorTrigger)
                            numberArray[l] = xCorrelationMax;
                    }
                    catch (FormatException)
                    {
                        // Undoes the increment below so unparsable fields, including empty ones
                        // between commas, are not counted.
                        l -= 1;
                    }

                    l += 1;

                }
            }

            tr.Close();

            // Count of parsed values across all lines, whether or not they were stored.
            return l;
        }

    }

}
