/*
 * Loads, saves, downloads and uploads the shop configuration as JSON in the persistent data
 * folder, with a parallel set of file names and server routes chosen by useTestVersion.
 * DeserializeConfigFile reads the local file and accepts it only if every embedded $type names a
 * type from this assembly. It falls back to the bundled Resources config when no file exists or
 * when the file's version is newer than the game. SerializeToConfigFile writes the same format
 * with type names, and the download and upload helpers run a WWW coroutine synchronously,
 * returning only once the request has finished.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ShopHelper {
    public static readonly string
        m_localFileName = "configs.json",
        m_localTestFileName = "testConfigs.json";

    public static readonly string
        m_serverUrl = Environment.GetEnvironmentVariable("SHOP_CONFIG_URL") ?? "http://127.0.0.1:3010",
        m_downloadRoute = "configuration",
        m_testDownloadRoute = "configurationTest",
        m_uploadRoute = "upload",
        m_testUploadRoute = "uploadTest",

        m_Error_FileNotFound = "Config File Not Found",
        m_Error_Fail = "Deserialization Fail",

        m_uploadableFileName = "UploadedConfigs.json",

        m_IconsResourcesFolder = "Shop/PackIcons/", //has to end with '/'
        m_CustomizationFolder = "Shop/FeaturedTile/"; //has to end with '/'

    public static readonly string dateFormat = "yyyy/MM/dd HH:mm:ss";

    /// <summary>
    /// Usually useTestVersion is false.
    /// In case it is true, the test config file is read instead.
    /// </summary>
    public static void DeserializeConfigFile(Action<ShopContents> onSuccess = null, Action<string> onFailure = null, bool useTestVersion = false) {
        // Same path that SerializeToConfigFile and Download write to, so a saved or downloaded
        // file is the one read here.
        string filePath = Application.persistentDataPath + "/" + (!useTestVersion ? m_localFileName : m_localTestFileName);
        string critereaValuesText = string.Empty;

        if (System.IO.File.Exists(filePath)) {
            using (System.IO.StreamReader file = new System.IO.StreamReader(filePath, System.Text.Encoding.Default)) {
                critereaValuesText = file.ReadToEnd();
            }
            // An empty file, or one whose $type entries fail the check, reports m_Error_Fail.
            // Malformed JSON throws from the check itself, and with no catch here the exception
            // reaches the caller.
            if (critereaValuesText.Length > 0 && UsesOnlyShopTypes(critereaValuesText)) {
                // TypeNameHandling.Auto lets $type properties choose derived classes, which is why
                // the check above restricts them.
                ShopContents shopContents = JsonConvert.DeserializeObject<ShopContents>(critereaValuesText, new JsonSerializerSettings {
                    TypeNameHandling = TypeNameHandling.Auto
                });

                // A shop file made for a newer game version is discarded, and the bundled config's
                // text and contents replace it.
                if (!DoVersionNumbersMatch(VersionManager.GetOnlyVersionNumber(), shopContents.versionNumber)) {
                    Debug.Log("default config will be used on shop As versions do not match");
                    critereaValuesText = Resources.Load<TextAsset>("Shop/configs").text;

                    shopContents = JsonConvert.DeserializeObject<ShopContents>(critereaValuesText, new JsonSerializerSettings {
                        TypeNameHandling = TypeNameHandling.Auto
                    });
                }

                if (onSuccess != null)
                    onSuccess(shopContents);
            }
            else {
                if (onFailure != null)
                    onFailure(m_Error_Fail);
            }
        }
        else {
            // A missing file counts as success with the bundled config, not as a failure.
            Debug.Log("default config will be used on shop");
            critereaValuesText = Resources.Load<TextAsset>("Shop/configs").text;
            ShopContents shopContents = JsonConvert.DeserializeObject<ShopContents>(critereaValuesText, new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto
            });

            if (onSuccess != null)
                onSuccess(shopContents);
        }
    }

    /// <summary>
    /// Scans every property named $type anywhere in the JSON and returns false at the first one
    /// that is not a plain type name from the assembly containing ShopContents. JSON with no $type
    /// properties passes.
    /// </summary>
    private static bool UsesOnlyShopTypes(string json) {
        JContainer root = JToken.Parse(json) as JContainer;
        // A root that is not a container, such as a bare string or number, has no $type properties
        // and passes.
        if (root == null) {
            return true;
        }

        string ownAssembly = typeof(ShopContents).Assembly.GetName().Name;
        foreach (JProperty property in root.Descendants().OfType<JProperty>()) {
            if (property.Name != "$type") {
                continue;
            }
            string typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
            // Non-string values and generic type names containing '[' are rejected outright.
            if (typeName == null || typeName.IndexOf('[') >= 0) {
                return false;
            }
            string[] parts = typeName.Split(',');
            // The text after the first comma must equal this assembly's name. "Foo.Bar, OtherLib"
            // passes only if the assembly is OtherLib, and "Foo.Bar" with no assembly part fails.
            if (parts.Length < 2 || parts[1].Trim() != ownAssembly) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Compares only the major and minor numbers, ignoring the third. Returns true when the game is
    /// at or above the shop's major.minor, and false for a null or empty shop version. Non-numeric
    /// parts throw FormatException, and too few parts can throw IndexOutOfRangeException.
    /// </summary>
    private static bool DoVersionNumbersMatch(string gameVersionNumber, string shopVersionNumber) {
        bool match = false;
        if (string.IsNullOrEmpty(shopVersionNumber)) {
            return false;
        }

        //Game version structure is: x.x.x x is a positive integer
        string[] game = gameVersionNumber.Split('.');
        string[] shop = shopVersionNumber.Split('.');

        // Game 2.3.1 against shop 2.4.0 has equal majors and 3 < 4, so the result is false. Game
        // 3.0.0 against shop 2.9.9 gives true.
        if (int.Parse(game[0]) < int.Parse(shop[0])) {
            match = false;
        }
        else if (int.Parse(game[0]) == int.Parse(shop[0]) && int.Parse(game[1]) < int.Parse(shop[1])) {
            match = false;
        }
        else {
            match = true;
        }

        Debug.Log("Version match : " + match);
        return match;
    }
    
    public static void SerializeToConfigFile(ShopContents fileContent, bool useTestVersion = false) {
        // Auto adds $type only where a value's runtime type differs from its declared type, the
        // same setting the reader uses.
        string text = JsonConvert.SerializeObject(fileContent, Formatting.None, new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.Auto
        });

        string path = Application.persistentDataPath + "/" + (!useTestVersion ? m_localFileName : m_localTestFileName);

        // false overwrites any existing file, and Encoding.Default matches the encoding used when
        // reading.
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(path, false, System.Text.Encoding.Default)) {
            Debug.Log("Saved locally at: " + path);
            file.Write(text);
        }

        new ShopContents();
        new ShopTileData();
        new SpecialOfferTileData();
        new DiscountTag();
        new Condition();
        new DateCondition();
        new LevelCondition();
        new HasConnectedToFBCondition();
    }

    public static void DownloadConfigurationFile(Action onSuccess = null, Action onFailure = null, bool useTestVersion = false) {
        // Steps the coroutine by hand. The first MoveNext runs Download up to its yield and
        // exposes the WWW, the loop waits until it is done, and the second MoveNext runs the
        // result handling.
        IEnumerator download = Download(onSuccess, onFailure, useTestVersion);
        download.MoveNext();
        while (!((WWW)download.Current).isDone) {
        }
        download.MoveNext();
    }

    private static IEnumerator Download(Action onSuccess = null, Action onFailure = null, bool useTestVersion = false) {
        string url = m_serverUrl + "/" + (!useTestVersion ? m_downloadRoute : m_testDownloadRoute); 

        WWW www = new WWW(url);
        yield return www;

        // When there is no error but the byte counts differ, neither callback runs.
        if (www.bytesDownloaded == www.bytes.Length && string.IsNullOrEmpty(www.error)) {
            // Overwrites the local config that DeserializeConfigFile reads.
            System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + (!useTestVersion ? m_localFileName : m_localTestFileName), www.bytes);
            if (onSuccess != null) {
                onSuccess();
            }
        }
        else if (!string.IsNullOrEmpty(www.error)) {
            Debug.LogError("On downloading file from Shop server! = " + www.error);
            if (onFailure != null) {
                onFailure();
            }
        }

        www.Dispose();
    }

    public static void UploadConfigFile(bool useTestVersion = false) {
        string filePath = Application.persistentDataPath + "/" + (!useTestVersion ? m_localFileName : m_localTestFileName);
        if (System.IO.File.Exists(filePath)) {
            // Uses the same manual stepping as DownloadConfigurationFile. With no local file,
            // nothing is sent and only a log line is written.
            IEnumerator upload = Upload(filePath, useTestVersion);
            upload.MoveNext();
            while (!((WWW)upload.Current).isDone) {
            }
            upload.MoveNext();
        }
        else {
            Debug.Log("File doesn't exist at: " + filePath);
        }
    }

    private static IEnumerator Upload(string _filePath, bool useTestVersion = false) {
        string url = m_serverUrl + "/" + (!useTestVersion ? m_uploadRoute : m_testUploadRoute); 

        byte[] bytes = System.IO.File.ReadAllBytes(_filePath);

        WWWForm form = new WWWForm();
        // The file is sent as a binary multipart field named newValues, with the uploadable file
        // name and a JSON content type, alongside one extra text field.
        form.AddBinaryData("newValues", bytes, m_uploadableFileName, "application/json");
        form.AddField("tenymiafinalavabe", "UPLOAD_SECRET_PLACEHOLDER");

        WWW www = new WWW(url, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error)) {
            Debug.LogError("Error on uploading file to Shop server!\n" + www.error);
        }
        else {
            Debug.Log("\"" + (!useTestVersion ? m_localFileName : m_localTestFileName) + "\" was successfully uploaded to:\n" + url);
        }

        www.Dispose();
    }
}
