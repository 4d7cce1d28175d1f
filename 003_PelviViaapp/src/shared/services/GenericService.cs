/*
 * Splits a string at occurrences of one separator character: once into two parts, up to twice into
 * three parts, or up to a given count into a list. The separators that are cut at never appear in
 * the pieces. The methods keep no shared state and each works on its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Security.Cryptography;

namespace PelviVia.app.shared.services
{
    public class GenericService
    {
        public GenericService() { }

        /// <summary>
        /// Cuts at the first separator only, so "a=b=c" with '=' gives ("a", "b=c"). Null, empty or
        /// separator-free input comes back unchanged as Left, paired with defaultRight.
        /// </summary>
        public (string Left, string Right) SplitByFirstSeparator(string input, char separator, string defaultRight = "")
        {

            if (string.IsNullOrEmpty(input))
            {
                return (input, defaultRight);
            }

            int index = input.IndexOf(separator);
            if (index == -1)
            {
                return (input, defaultRight);
            }
            string left = input.Substring(0, index);
            string right = input.Substring(index + 1);

            return (left, right);
        }

        public (string Left, string Middle, string Right) SplitByTwoSeparators(string input, char separator) {

            // Unlike SplitByFirstSeparator, null input becomes three empty strings here.
            if (string.IsNullOrEmpty(input))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            int firstIndex = input.IndexOf(separator);
            if (firstIndex == -1)
            {
                return (input, string.Empty, string.Empty);
            }

            // The search starts past the first separator so it is not found again; "a,b,c,d" gives
            // ("a", "b", "c,d").
            int secondIndex = input.IndexOf(separator, firstIndex + 1);
            if (secondIndex == -1)
            {
                // Solo un separador
                string left = input.Substring(0, firstIndex);
                string middle = input.Substring(firstIndex + 1);
                return (left, middle, string.Empty);
            }

            string left2 = input.Substring(0, firstIndex);
            string middle2 = input.Substring(firstIndex + 1, secondIndex - firstIndex - 1);
            string right = input.Substring(secondIndex + 1);

            return (left2, middle2, right);
        }

        public static List<string> SplitBySeparator(string input, char separator, int maxSeparators)
        {
            List<string> parts = new List<string>();

            // Null or empty input, or a limit below 1, yields a one-item list, with null turned
            // into "".
            if (string.IsNullOrEmpty(input) || maxSeparators < 1)
            {
                parts.Add(input ?? string.Empty);
                return parts;
            }

            int startIndex = 0;

            for (int i = 0; i < maxSeparators; i++)
            {
                int separatorIndex = input.IndexOf(separator, startIndex);

                if (separatorIndex == -1) // No hay más separadores
                {
                    break;
                }

                parts.Add(input.Substring(startIndex, separatorIndex - startIndex));
                // Adjacent separators produce empty items, and the list never exceeds
                // maxSeparators + 1 entries; "a,b,c" with limit 1 gives ["a", "b,c"].
                startIndex = separatorIndex + 1; // Mover el índice después del separador
            }

            // Agregar el resto de la cadena sin más posibles separaciones
            parts.Add(input.Substring(startIndex));

            return parts;
        }
    }
}
