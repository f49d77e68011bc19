using System;
using System.Linq;

namespace License.Client.Helpers
{
    internal static class StringHelper
    {
        /// <summary>
        /// Convierte una cadena hexadecimal en un array de bytes.
        /// </summary>
        /// <param name="hex">
        /// Cadena hexadecimal.
        /// </param>
        /// <returns>
        /// Array de bytes que representa la cadena.
        /// </returns>
        public static byte[] HexStringToByteArray(this string hex)
        {
            // hex must be non-null with an even length. An odd length throws at hex[i + 1].
            var arr = new byte[hex.Length >> 1];
            // The table is indexed by the upper-cased char minus '0'. 'A' (65) gives index 17,
            // which maps to 10, so "1F" becomes 31. Chars ':' to '@' map to 0, and chars outside
            // '0' to 'F' throw.
            var l = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 0, 0, 0, 0, 0, 0, 10, 11, 12, 13, 14, 15 };
            var i = 0;
            while (i < hex.Length)
            {
                arr[i >> 1] = (byte)((l[char.ToUpper(hex[i]) - 48] << 4) | l[char.ToUpper(hex[i + 1]) - 48]);
                i += 2;
            }

            return arr;
        }

        /// <summary>
        /// Elimina la primera línea de la cadena.
        /// </summary>
        /// <param name="input">
        /// Cadena de texto.
        /// </param>
        /// <returns>
        /// Cadena de texto sin la primera línea.
        /// </returns>
        public static string RemoveFirstLine(this string input)
        {
            // Splits only on Environment.NewLine. Input without that sequence returns an empty
            // string.
            string[] lines = input.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            return String.Join(Environment.NewLine, lines.Skip(1).ToArray());
        }
    }
}
