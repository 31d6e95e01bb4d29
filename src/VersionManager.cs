/*
 * Reads the version string once from the VersionNumber TextAsset in Resources, deserializing it as
 * an XML-serialized string, and caches it in a static field; Start shows it in the VersionNumber
 * text.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class VersionManager : MonoBehaviour
{
    public Text VersionNumber;
    static string versionFormat = "Version : {0}.{1}.{2}";
    const string c_SavePath = "/Resources/VersionNumber.txt";
    private static string currentVersion;

    // -------

    void Start ()
    {
        VersionNumber.text = GetVersionNumber();
    }

    public static string GetVersionNumber ()
    {
        if (currentVersion == null)
        {
            // IF IT MOVES, FIND IT! NO MORE HARDCODED PATHS!
            var resource = Resources.Load<TextAsset>("VersionNumber");

            var ser = new XmlSerializer(typeof(string));
            var stringReader = new StringReader(resource.text);
            // DTDs are ignored and no external resources are resolved while the XML is read.
            var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            currentVersion = ser.Deserialize(xmlReader) as string;
            stringReader.Close();
            stringReader.Dispose();
        }

        return currentVersion;
    }

    public static string GetOnlyVersionNumber()
    {
        var versionString = GetVersionNumber();

        // Keeps the trimmed text between the first colon and any second one, so "Version : 1.2.3"
        // gives 1.2.3; a string with no colon throws IndexOutOfRangeException.
        return versionString.Split(':')[1].Trim();
    }
}
