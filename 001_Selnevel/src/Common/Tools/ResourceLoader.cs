/*
 * Fetches a resource file for a browser-hosted WPF application and can pull one named resource out
 * of it. The public overloads fill in the current UI culture and default flags, then build a
 * directory prefix from the language and hosting mode. The private loader then reads the bytes
 * over HTTP or HTTPS from the host the application came from, or from a file beside its local
 * source. With no resource name the raw bytes are returned. Otherwise the bytes are loaded as an
 * assembly, and the first .resources entry whose key contains the name is returned, with .baml
 * entries turned into a ResourceDictionary. Any failure yields null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Selnevel.Common.NetWork;
using System.Windows.Resources;
using System.IO;
using System.Resources;
using System.Windows.Markup;
using System.Reflection;
using System.Threading;


namespace Selnevel.Common.Tools
{
    /// <summary>
    /// リソースファイル管理
    /// </summary>
    public class ResourceLoader
    {
        /// <summary>
        /// リソースファイル管理
        /// </summary>
        /// <param name="resourceFileName">リソースファイル名</param>
        /// <param name="resourceName">リソース名（要求先リソースが名称のみの形で存在する場合に指定する）</param>
        /// <returns>リソースファイルから抽出したリソースを格納するIDictionaryオブジェクト</returns>
        public static object LoadResource(string resourceFileName, string resourceName)
        {
            // Both flags default to true, so a language that ViewLanguage treats as a global model
            // makes this overload return null.
            return LoadResource(resourceFileName, resourceName, true, true);
        }

        /// <summary>
        /// リソース取得メソッド
        /// </summary>
        /// <param name="resourceFileName">リソースファイル名</param>
        /// <param name="resourceName">リソース名（要求先リソースが名称のみの形で存在する場合に指定する）</param>
        /// <param name="isAccordingToLang">リソースファイルの言語コードに合わせた検索を行う場合：true、行わない場合：false
        /// <para>local.d以下のリソースファイル取得に使用する。</para>
        /// </param>
        /// <returns>リソースファイルから抽出したリソースを格納するIDictionaryオブジェクト</returns>
        public static object LoadResource(string resourceFileName, string resourceName, bool isAccordingToLang, bool isCheckLang)
        {
            // The calling thread's UI culture name, such as "ja-JP", becomes the language folder.
            return LoadResource(Thread.CurrentThread.CurrentUICulture.Name, resourceFileName, resourceName, isAccordingToLang, isCheckLang);
        }

        /// <summary>
        /// リソース取得メソッド
        /// </summary>
        /// <param name="lang">言語コード</param>
        /// <param name="resourceFileName">リソースファイル名</param>
        /// <param name="resourceName">リソース名（要求先リソースが名称のみの形で存在する場合に指定する）</param>
        /// <param name="isAccordingToLang">リソースファイルの言語コードに合わせた検索を行う場合：true、行わない場合：false
        /// <para>local.d以下のリソースファイル取得に使用する。</para>
        /// </param>
        /// <returns>リソースファイルから抽出したリソースを格納するIDictionaryオブジェクト</returns>
        public static object LoadResource(string lang, string resourceFileName, string resourceName, bool isAccordingToLang, bool isCheckLang)
        {
            // For a web source and a non-global "ja-JP" the prefix is
            // "application/local.d/ja-JP/", for a global language "application/ja-JP/", and for a
            // local file "ja-JP\". Without language matching it is "application/" on the web and
            // empty otherwise.
            string path = string.Empty;
            if (isAccordingToLang)
            {
                bool isGlobalModel = false;
                if (ViewLanguage.IsGlobalModel(lang))
                {
                    isGlobalModel = true;
                }
                // Only isCheckLang lets a global-model language stop the load; without it the
                // global language folder is still used.
                if (isCheckLang)
                {
                    if (isGlobalModel)
                    {
                        return null;
                    }
                }
                if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
                {
                    path = "application/" + (!isGlobalModel ? "local.d/" : string.Empty) + lang + "/";
                }
                else
                {
                    path = lang + "\\";
                }
            }
            else
            {
                if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
                {
                    path = "application/";
                }
            }

            return LoadResource(path, resourceFileName, resourceName);
        }

        /// <summary>
        /// リソース取得メソッド本体
        /// <para>このメソッドを実行するには、格納されているディレクトリまで指定する必要がある。</para>
        /// <para>言語別のフォルダ管理を行っている場合は、フォルダ名(各国語の文字列)をパスに含める必要があることに注意(要素の実際の格納場所は自動でソートされない為）</para>
        /// </summary>
        /// <param name="resourcePath">リソースファイル格納パス</param>
        /// <param name="resourceFileName">リソースファイル名</param>
        /// <param name="resourceName">リソース名（要求先リソースが名称のみの形で存在する場合に指定する）</param>
        /// <returns>リソースファイルから抽出したリソースを格納するIDictionaryオブジェクト</returns>
        /// <remarks>Webリソースから取得する場合は、resourcePathの最後に「/」を指定する。
        /// <para>フルパスの場合は、resourcePathの最後に「\」を指定する。</para>
        /// <para>リソースのパスは、javaをもとに作成している為、スラッシュ区切りで記述する必要がある。</para>
        /// </remarks>
        private static object LoadResource(string resourcePath, string resourceFileName, string resourceName)
        {
            try
            {
                byte[] bytes = null;
                // With no browser source the bytes stay null and the method returns null, so
                // loading works only in a browser-hosted application.
                if (BrowserInteropHelper.Source != null)
                {
                    if (!BrowserInteropHelper.Source.IsFile)
                    {
                        //Webからリソース取得
                        ConnectionData connectionData = new ConnectionData();
                        // Host and scheme come from the application's own source address; any
                        // scheme other than "https" uses plain HTTP.
                        connectionData.HostName = BrowserInteropHelper.Source.Authority;
                        connectionData.ConnectType =
                            BrowserInteropHelper.Source.Scheme == "https"
                                ? ConnectionData.ConnectionType.HTTPS
                                : ConnectionData.ConnectionType.HTTP;
                        FileDownloader downloader = new FileDownloader(connectionData);
                        // The web path is joined by plain concatenation, so resourcePath must
                        // already end with "/".
                        bytes = downloader.DownloadFile(resourcePath + resourceFileName);
                    }
                    else
                    {
                        //フルパスで指定されたリソース取得
                        //リソースファイルのパス取得
                        string loadPath = BrowserInteropHelper.Source.LocalPath;
                        // Keeps the source directory up to its last backslash: a source of
                        // C:\app\start.xbap with the prefix "ja-JP\" reads C:\app\ja-JP\ followed
                        // by the file name.
                        loadPath = loadPath.Remove(loadPath.LastIndexOf("\\")) + "\\" + resourcePath + resourceFileName;

                        //リソースファイルの読み込み
                        FileStream stream = new FileStream(loadPath, FileMode.Open, FileAccess.Read);
                        bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                }

                if (bytes != null)
                {
                    if (string.IsNullOrEmpty(resourceName))
                    {
                        //リソースの内容を返す
                        return bytes.Clone();
                    }
                    else
                    {
                        //アセンブリにして取得
                        Assembly asm = Assembly.Load(bytes);
                        string[] resNames = asm.GetManifestResourceNames();
                        foreach (string val in resNames)
                        {
                            //"×××.baml"や拡張子がない場合が存在するので、".resource"で再度絞り込みを行う必要有り
                            if (!val.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            IDictionary<string, object> resDic = GetResDic(asm, val);
                            foreach (KeyValuePair<string, object> dicItem in resDic)
                            {
                                // Matching is a case-insensitive substring test on the key, so
                                // "logo" also matches "images/logo.png"; the first hit in
                                // enumeration order wins.
                                if (dicItem.Key.ToLower().Contains(resourceName.ToLower()))
                                {
                                    // The test looks at the requested name, not the key, so a
                                    // request ending in ".baml" expects the matched value to be a
                                    // stream of BAML.
                                    if (resourceName.EndsWith(".baml"))
                                    {
                                        return (ResourceDictionary)LoadBaml((Stream)dicItem.Value);
                                    }
                                    else
                                    {
                                        return dicItem.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// アセンブリに格納されているリソーススッテム(Key：リソース名　Value：リソース本体)を返す
        /// </summary>
        /// <param name="asm">対象アセンブリ</param>
        /// <param name="resName">指定アセンブリに含まれているリソーススッテム名称</param>
        /// <returns>対象リソース</returns>
        private static IDictionary<string, object> GetResDic(Assembly asm, string resName)
        {
            // Reads every entry of one .resources stream into a dictionary keyed by the entry
            // name's string form; the reader is disposed when the loop ends.
            Stream stream = asm.GetManifestResourceStream(resName);

            IDictionary<string, object> resDic = new Dictionary<string, object>();
            using (ResourceReader reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry val in reader.OfType<DictionaryEntry>())
                {
                    resDic.Add(val.Key.ToString(), val.Value);
                }
            }
            return resDic;
        }

        /// <summary>
        /// stream(BAML情報)を、RESOURCE オブジェクトに変換する
        /// </summary>
        /// <param name="stream">BAML情報</param>
        /// <returns>変換後のリソース</returns>
        private static object LoadBaml(Stream stream)
        {
            Assembly asmPresentation = Assembly.GetAssembly(typeof(System.Windows.Controls.Button));
            // Checks the runtime major version: on 4 it builds the object through Baml2006Reader
            // and XamlObjectWriter, otherwise it calls XamlReader.LoadBaml.
            if (Environment.Version.Major == 4) //NET Framework Ver4 の場合
            {
                Assembly asmXaml = Assembly.Load(
                    "System.Xaml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                // Baml2006Reader is looked up by name in the assembly that contains Button, and
                // every type and member in this branch is reached by reflection.
                Type Baml2006ReaderType = asmPresentation.GetType("System.Windows.Baml2006.Baml2006Reader");
                object baml2006Reader = Activator.CreateInstance(Baml2006ReaderType, new object[] { stream });
                PropertyInfo schemaContextprop = Baml2006ReaderType.GetProperty("SchemaContext");
                object schemaContext = schemaContextprop.GetGetMethod().Invoke(baml2006Reader, null);
                Type XamlObjectWriterType = asmXaml.GetType("System.Xaml.XamlObjectWriter");
                object xamlObjectWriter =
                    Activator.CreateInstance(XamlObjectWriterType, new object[] { schemaContext });
                MethodInfo Baml2006ReaderRead = Baml2006ReaderType.GetMethod("Read");
                MethodInfo XamlObjectWriterWriteNode = XamlObjectWriterType.GetMethod("WriteNode");
                // Copies each node from the reader into the writer until Read returns false; the
                // writer's Result is then the root object built from the BAML.
                while ((bool)Baml2006ReaderRead.Invoke(baml2006Reader, null))
                {
                    XamlObjectWriterWriteNode.Invoke(xamlObjectWriter, new object[] { baml2006Reader });
                }

                PropertyInfo resultProperty = XamlObjectWriterType.GetProperty("Result");

                return resultProperty.GetGetMethod().Invoke(xamlObjectWriter, null);
            }
            else //NET Framework Ver3.5の場合
            {
                ParserContext context = new ParserContext();

                Type xamlReaderType = asmPresentation.GetType("System.Windows.Markup.XamlReader");
                // LoadBaml is found with the NonPublic and Static binding flags and invoked with a
                // fresh ParserContext, with the remaining arguments null and false.
                MethodInfo method = xamlReaderType.GetMethod("LoadBaml",
                    BindingFlags.NonPublic | BindingFlags.Static);
                return method.Invoke(null, new object[] { stream, context, null, false });
            }
        }

    }
}
