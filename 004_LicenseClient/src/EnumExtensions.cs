using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace License.Client
{
    /// <summary>
    /// Clase de extensión para Enum.
    /// </summary>
    public static class EnumExtensions
    {
        #region Métodos

        /// <summary>
        /// Obtiene la descripción del tipo de enumeración.
        /// </summary>
        /// <param name="value">Valor de la enumeración.</param>
        /// <returns>Descripción del tipo de enumeración.</returns>
        public static string GetDescription(this Enum value)
        {
            // Validación.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var result = value.ToString();
            // GetField returns null when ToString yields no single member name, for example an
            // undefined number or a combined flags value. Such values give null, not text.
            var fieldInfo = value.GetType().GetField(result);
            if (fieldInfo == null)
            {
                return null;
            }

            var descriptionAttributes = (EnumAttribute[])fieldInfo.GetCustomAttributes(typeof(EnumAttribute), false);

            // Only the first EnumAttribute counts. Without one, the member name from ToString is
            // returned.
            if (descriptionAttributes != null && descriptionAttributes.Length > 0)
            {
                result = descriptionAttributes[0].Name;
            }

            return result;
        }

        /// <summary>
        /// Obtiene una lista con los elementos de una enumeración.
        /// </summary>
        /// <param name="type">Tipo del enum.</param>
        /// <returns>Lista con todos los elementos de la enumeración.</returns>
        public static IList ToList(this Type type)
        {
            // Validación.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var list = new ArrayList();
            // Enum.GetValues throws ArgumentException when type is not an enum.
            var values = Enum.GetValues(type);

            foreach (Enum value in values)
            {
                // Items are KeyValuePair<Enum, string> in an untyped ArrayList, so callers must
                // cast each entry.
                list.Add(new KeyValuePair<Enum, string>(value, GetDescription(value)));
            }

            return list;
        }

        #endregion
    }

    /// <summary>
    /// Clase de extensión para añadir nombre personalizado a las distintas constantes de las enumeraciones.
    /// </summary>
    public class EnumAttribute : Attribute
    {
        #region Propiedades

        /// <summary>
        /// Nombre.
        /// </summary>
        public string Name { get; set; }

        #endregion
    }
}
