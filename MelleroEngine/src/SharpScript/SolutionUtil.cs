using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Mellero.Common.Rom;
using Mellero.Engine.Properties;
using System.Xml;
using System.IO;
namespace Mellero.Engine.SharpScript
{
    public class SolutionUtil
    {
        public const string sSlnTemplate =
@"Microsoft Visual Studio Solution File, Format Version 12.00
# Visual Studio Version 16
VisualStudioVersion = 16.0.31624.102
MinimumVisualStudioVersion = 10.0.40219.1
Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = ""BakinProject"", ""BakinProject.csproj"", ""{F056336B-FA53-50F9-060E-546B143D030D}""
EndProject
";
        public const string sProjectFileEntryTemplate =
@"    <Compile Include=""{0}"" />";

        #region AssocQueryString
        /// <summary>
        /// Flags used by <see cref="SHAPI.AssocQueryString"/>
        /// </summary>
        [Flags]
        enum AssocF
        {
            None = 0,
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200,
            Init_IgnoreUnknown = 0x400,
            Init_FixedProgId = 0x800,
            IsProtocol = 0x1000,
            InitForFile = 0x2000
        }

        /// <summary>
        /// Values used by <see cref="SHAPI.AssocQueryString"/>
        /// </summary>
        enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic,
            InfoTip,
            QuickTip,
            TileInfo,
            ContentType,
            DefaultIcon,
            ShellExtension,
            DropTarget,
            DelegateExecute,
            SupportedUriProtocols,
            Max
        }

        /// <summary>
        /// Determines the string data associated with a file extension or protocol.
        /// </summary>
        /// <param name="flags">Flags used to determine the search criteria or retrieval option. One or more of the
        /// <see cref="SHAPI.AssocF"/> values.</param>
        /// <param name="str">Value used to determine the type of data to be retrieved. One of the <see cref="SHAPI.AssocStr"/>
        /// values.</param>
        /// <param name="pszAssoc">File extension or protocol.</param>
        /// <param name="pszExtra">Optional. A document class, executable program or application name.</param>
        /// <param name="pszOut">The associated string.</param>
        /// <param name="pcchOut">When <see cref="uint.MinValue"/> is passed to this parameter, the function returns S_OK and the
        /// value pcchOut points to is set to the size of the returned string (including the terminating null character).
        /// If the function fails, this parameter contains the nonzero length (not including the terminating null character)
        /// of the raw data.
        /// <para>When a pointer to an existing buffer is passed to this parameter, pcchOut is used to report the size of the
        /// returned data, and the function returns S_FALSE. Only successful queries return S_OK.</para></param>
        /// <remarks>
        /// Applications that provide a user interface should first call <see cref="SHAPI.AssocQueryString"/> with
        /// <see cref="SHAPI.AssocStr.FriendlyDocName"/> as the value of the <paramref name="str"/> parameter in order to
        /// retrieve the "friendly" description of the file type. This is the string that displays, for example, in the registry
        /// editor.
        /// <para>To retrieve further information, the application can then make a subsequent call using
        /// <see cref="SHAPI.AssocStr.Executable"/> as the value of the <paramref name="str"/> parameter. If successful, this call
        /// returns the file name of the executable program used to open the document. It does not return a path; be sure to
        /// take this into account if the path is needed. The following code example illustrates the use of
        /// <see cref="SHAPI.AssocQueryString"/>.</para>
        /// </remarks>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        extern static uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra,
            [Out] StringBuilder pszOut, [In][Out]ref uint pcchOut);
        #endregion

        /// <summary>
        /// Returns the program registered to open files with the given extension or path, or an
        /// empty string when none is found. The first call passes a null buffer only to learn the
        /// needed length, which includes the terminating null; the second call fills a buffer of
        /// that size.
        /// </summary>
        public static string FindAssociatedExecutable(string extName)
        {
            uint length = 0;
            AssocQueryString(AssocF.Init_IgnoreUnknown, AssocStr.Executable, extName, null, null, ref length);
            // A zero length means no association was found, so callers must treat an empty result
            // as "no editor" and not try to start it.
            if(length == 0)
            {
                return string.Empty;
            }
            var builder = new StringBuilder((int)length);
            AssocQueryString(AssocF.Init_IgnoreUnknown, AssocStr.Executable, extName, null, builder, ref length);
            return builder.ToString();
        }

        /// <summary>
        /// Reads the framework version from this assembly's TargetFrameworkAttribute display name,
        /// taking the text after the last space, e.g. ".NET Framework 4.6.2" gives "4.6.2". Returns
        /// null when the attribute or the named argument is absent.
        /// </summary>
        public static string GetNetFrameworkTarget()
        {
            var attributes = typeof(SolutionUtil).Assembly.CustomAttributes;
            foreach(var attr in attributes)
            {
                if(attr.AttributeType.Name== "TargetFrameworkAttribute")
                {
                    foreach(var namedArg in attr.NamedArguments)
                    {
                        if(namedArg.MemberName== "FrameworkDisplayName")
                        {
                            string displayName = (namedArg.TypedValue.Value as string);
                            int idx = displayName.LastIndexOf(" ")+1;
                            // LastIndexOf returns -1 when there is no space, so idx is 0 and no
                            // version is returned.
                            if(idx>0)
                            {
                                return displayName.Substring(idx);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes sure a project and a solution exist one level above projDir, registers every
        /// script file under projDir in the project, then opens the solution in the associated
        /// editor. Does nothing when projDir does not exist.
        /// </summary>
        public static void createAndOpenVSProject(string projDir, string execDir, string srcPath)
        {
            if (!Directory.Exists(projDir))
            { return; }
            string projFilePath = projDir + System.IO.Path.DirectorySeparatorChar
                + ".." + System.IO.Path.DirectorySeparatorChar
                + "BakinProject.csproj";
            string slnFilePath = projDir + System.IO.Path.DirectorySeparatorChar
                + ".." + System.IO.Path.DirectorySeparatorChar
                + "BakinProject.sln";

            // Paths here are relative to the project file, in the form "script\..." as built by
            // getScriptFileList, so they can be compared with existing Include values.
            List<string> scriptFileList = getScriptFileList(projDir);
            bool csProjExists = false;

            //csprojファイルが存在するか？
            if (File.Exists(projFilePath))
            {
                //あったら存在するcsファイルを列挙して既に登録されているcsファイルには含まない
                //新しく追加されているcsファイルは追加する
                var doc = new XmlDocument();
                // Turning off the resolver stops Load from fetching external DTDs or entities
                // named in the project file.
                doc.XmlResolver = null;
                doc.Load(projFilePath);
                bool forceSave = false;
                // fix exe path
                var hitPathNodes = doc.GetElementsByTagName("HintPath");
                // Reference hint paths to these engine libraries are rewritten to the current
                // install's lib folder, so a project made by another install still builds. The
                // match is on the last backslash-separated segment and is case-sensitive.
                HashSet<string> sInternalDlls = new HashSet<string>() { "bakinengine.dll", "common.dll", "SharpZalvabexCore.dll" };
                foreach (XmlNode hitPathNode in hitPathNodes)
                {
                    var pathSplit = hitPathNode.InnerText.Split('\\');
                    if (sInternalDlls.Contains(pathSplit.Last()))
                    {
                        string updatePath = execDir + "lib" + System.IO.Path.DirectorySeparatorChar + pathSplit.Last();
                        if (hitPathNode.InnerText != updatePath)
                        {
                            // The file is only rewritten when something changed, so an unchanged
                            // project keeps its timestamp.
                            forceSave = true;
                            hitPathNode.InnerText = updatePath;
                        }
                    }
                }


                XmlNodeList xlist = doc.GetElementsByTagName("Compile");
                if (xlist.Count > 0)
                {
                    // A project with no Compile element at all is treated as missing and is
                    // overwritten from the template below, since there is no node to clone for new
                    // entries.
                    csProjExists = true;
                    XmlNode csParent = xlist[0].ParentNode;

                    foreach (XmlNode targetNode in xlist)
                    {
                        if (targetNode.Name != "Compile") { continue; }
                        // Each file already listed is removed, so only new files remain in the
                        // list. Files listed in the project but deleted from disk are left in
                        // place.
                        scriptFileList.Remove(targetNode.Attributes["Include"].Value);
                    }
                    forceSave |= scriptFileList.Count > 0;
                    foreach (string sourcePath in scriptFileList)
                    {
                        // New entries copy the first Compile node, so they share its element shape
                        // and land under the same parent.
                        XmlNode newNode = xlist[0].Clone();
                        newNode.Attributes["Include"].Value = sourcePath;
                        csParent.AppendChild(newNode);
                    }
                    if (forceSave)
                    {
                        doc.Save(projFilePath);
                    }
                }
            }
            //なかったら作って登録
            if (!csProjExists)
            {
                // Written from the template when no usable project exists. Template slots are: 0
                // framework version, 1 executable directory, 2 the joined Compile lines.
                using (System.IO.StreamWriter projSw = new System.IO.StreamWriter(projFilePath))
                {
                    string scriptIncludeGroup = "";
                    foreach (string sourcePath in scriptFileList)
                    {
                        scriptIncludeGroup += string.Format(sProjectFileEntryTemplate, sourcePath) + "\n";
                    }
                    projSw.Write(string.Format(Mellero.Engine.Properties.Resources.str_ProjectTemplate,
                        GetNetFrameworkTarget(),execDir, scriptIncludeGroup));
                }
            }

            // An existing solution is never rewritten; only a missing one is created from the
            // fixed template.
            if (!System.IO.File.Exists(slnFilePath))
            {
                using (System.IO.StreamWriter slnSw = new System.IO.StreamWriter(slnFilePath))
                {
                    slnSw.Write(sSlnTemplate);
                }
            }

            // Prefers the editor registered for solution files and passes the source file as a
            // second argument when it exists. Failing that, opens the source file alone with its
            // own association, or with Notepad as the last resort.
            string exePath = FindAssociatedExecutable(slnFilePath);
            if (File.Exists(exePath))
            {
                if (File.Exists(srcPath))
                {
                    Process.Start(exePath, "\"" + slnFilePath + "\"" + " " + "\"" + srcPath + "\"");
                }
                else
                {
                    Process.Start(exePath, "\"" + slnFilePath + "\"");
                }
            }
            else if (File.Exists(srcPath))
            {
                exePath = FindAssociatedExecutable(srcPath);
                if (File.Exists(exePath))
                {
                    Process.Start(exePath, "\"" + srcPath + "\"");
                }
                else
                {
                    Process.Start("Notepad", srcPath);
                }
            }
        }

        /// <summary>
        /// Lists every .cs file under projPath, in all subfolders, as a path starting with "script"
        /// followed by the part after projPath. For example "C:\p\script" and "C:\p\script\a\b.cs"
        /// give "script\a\b.cs". This assumes projPath is the folder named "script" next to the
        /// project file.
        /// </summary>
        public static List<string> getScriptFileList(string projPath)
        {
            var files = Directory.GetFiles(projPath, "*.cs", SearchOption.AllDirectories);
            List<string> list = new List<string>();
            foreach (var file in files)
            {
                string fileFromCsProj = "script" + file.Substring(projPath.Length);
                list.Add(fileFromCsProj);
            }
            return list;
        }
    }
}
