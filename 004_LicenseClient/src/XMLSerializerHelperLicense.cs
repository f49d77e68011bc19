using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using License.Client.Helpers;

/// <summary>
/// Extensiones para utilizar la clase XmlSerializator fácilmente.
/// </summary>
[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
public static class XMLSerializerHelperLicense
{
    /// <summary>
    /// Diccionario de claves/valores de nuestra entidad y su XmlSerializer. Para mantener en memoria un objeto
    /// XmlSerializer correspondiente a un objeto de datos determinado.
    /// </summary>
    private static Dictionary<Type, XmlSerializer[]> _map;

    /// <summary>
    /// Obtiene el XmlSerializer correspondiente a un determinado objeto.
    /// </summary>
    /// <param name="type">
    /// Tipo de la clase del tipo de objeto del que se quiere obtener el XmlSerializer.
    /// </param>
    /// <returns>
    /// Serializador correspondiente al objeto.
    /// </returns>
    private static XmlSerializer[] GetXmlSerializerBy(Type type)
    {
        #region Validación

        // si no está creado el diccionario lo creamos.
        if (_map == null)
        {
            // Serializers are cached per type for the life of the process. FromTypes generates
            // code on every call, so reusing them avoids that cost.
            _map = new Dictionary<Type, XmlSerializer[]>();
        }

        // Si existe un serializador creado para ese objeto en el diccionario lo cogemos de aquí. Si no creamos
        // uno nuevo para pasar a dicho objeto y lo guardamos en el diccionario.
        if (_map.ContainsKey(type))
        {
            return _map[type];
        }

        #endregion

        // Creamos el serializador del objeto determinado.
        XmlSerializer[] serializer;
        // FromTypes gets one type, so the array has a single entry, which callers read at [0].
        serializer = XmlSerializer.FromTypes(new[] { type });

        // Lo guardo en memoria para evitar tener que instanciar uno nuevo posteriormente.
        _map.Add(type, serializer);

        return serializer;
    }

    #region Métodos de Guardado

    /// <summary>
    /// Guarda el objeto de datos indicado en la ruta de archivo especificada haciendo uso del motor de serialización
    /// basado en la clase XMLSerializator de .NET Framework.
    /// </summary>
    /// <typeparam name="T">
    /// Tipo del objeto genérico.
    /// </typeparam>
    /// <param name="fileName">
    /// Ruta del archivo donde se va a volcar el objeto deseado.
    /// </param>
    /// <param name="object">
    /// Objeto que se quiere guardar.
    /// </param>
    /// <returns>
    /// true si se ha guardado el objeto. false si no se ha guardado el objeto.
    /// </returns>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public static bool SaveDataSecure<T>(string fileName, T @object) where T : new()
    {
        #region Validación

        // Validación.
        if (@object == null || string.IsNullOrEmpty(fileName))
        {
            // Invalid input returns false instead of throwing.
            return false;
        }
        #endregion

        // Obtiene el XmlSerializer apropiado para nuestro tipo..
        var serializer = GetXmlSerializerBy(typeof(T));

        // Serialize usando las clases de System.XML, teniendo que serializar primero a string y después construir
        // el xml, para después poder encriptar dicho xml.

        var nameSpaces = new XmlSerializerNamespaces();

        // El namespace se quita para reducir tamaño del xml.
        nameSpaces.Add(string.Empty, string.Empty);

        // Si el archivo existe lo borra, creo que así se sobreescribe mejor para que queden conservados los últimos
        // cambios en el objeto serializado.
        if (File.Exists(fileName))
        {
            // The old file is deleted before serializing, so a later exception leaves no file at
            // all.
            File.Delete(fileName);
        }

        // Serializador xml.
        var stringBuilder = new StringBuilder();
        var stringWriter = new StringWriter(stringBuilder);

        // Serializa el objeto.
        serializer[0].Serialize(stringWriter, @object, nameSpaces);

        // Guarda en un documento el objeto serializado.
        var document = new XmlDocument { PreserveWhitespace = false };
        // Serializing to a StringWriter makes the declaration name utf-16, and Save writes the
        // file in the encoding named there.
        document.LoadXml(stringBuilder.ToString());

        // Ciframos el elemento con la contraseña.
        Crypto.EncryptWithString(document.DocumentElement);

        // If encryption failed silently, the file is saved in plaintext.
        document.Save(fileName);

        return true;
    }
    #endregion
    #region Métodos de Carga
    /// <summary>
    /// Carga un fichero serializado. Y lo devuelve en un objeto T (tiene que ser el mismo que el objeto que se
    /// guardó).
    /// </summary>
    /// <typeparam name="T">
    /// Tipo del objeto genérico.
    /// </typeparam>
    /// <param name="fileName">
    /// Ruta del archivo.
    /// </param>
    /// <returns>
    /// El objeto generado. Si el documento no tiene el formato esperado (T) devuelve el valor por defecto de T.
    /// </returns>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public static T LoadDataFromString<T>(string fileName) where T : new()
    {
        #region Serialización
        // Carga el xml encriptado en un documento para poder desencriptarlo.
        var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };

        // Cargamos en el documento xml el fichero que se nos ha indicado.
        document.Load(fileName);

        // Desencriptamos el documento.
        Crypto.Decrypt(document);

        // Limpiamos el xml de caracteres no deseados para generar el objeto.
        var xmlAsString = document.GetXmlAsString();
        // Load and Decrypt exceptions are not caught and reach the caller. The declaration is
        // removed because it names the writer's encoding, which would not match the bytes built
        // below from Encoding.Default.
        if (xmlAsString != null && xmlAsString.ToLower().StartsWith("<?xml"))
        {
            xmlAsString = xmlAsString.RemoveFirstLine();
        }
        #endregion
        // Obtenemos el serializador del tipo de objeto que queremos.
        var serializer = GetXmlSerializerBy(typeof(T));

        object result = null;

        if (xmlAsString != null)
        {
            // Obtenemos un array de bytes del xml en cadena.
            var byteArray = Encoding.Default.GetBytes(xmlAsString);

            // Encoding.Default is the system ANSI code page on .NET Framework. Characters it
            // cannot represent become '?' before deserializing.
            MemoryStream stream = null;

            // Any deserialization failure is swallowed, so result stays null and default(T) is
            // returned.
            try
            {
                using (stream = new MemoryStream(byteArray))
                {
                    // Deserializamos el array de bytes con nuestro serializador de tipo T.
                    result = serializer[0].Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                // Si devuelve excepción será que el documento no tiene el formato esperado.
                // tanto si queremos comprobarlo o no (triste pero cierto).
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        // Comprobamos que el objeto no sea nulo y sea del tipo que esperamos.
        if (result == null || result.GetType() != typeof(T))
        {
            // The type must match T exactly. For reference types, default(T) is null.
            return default(T);
        }

        return (T)result;
    }
    #endregion
}
