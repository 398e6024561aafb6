/*
 * Finds a font family by the name in ToolFont and applies it to a control tree while keeping each
 * control's point size. The constructor resolves the family once, setControlFont then walks the
 * tree, and Dispose releases the font collection created during the lookup.
 */
using System;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace ObvoNix.Util
{
    /**
     * @brief フォント関連の処理を行うクラス
     * テーマ適用クラスよりも前処理でフォント指定を行うのでデザイナ以外は基本的に動作しないはず
     */
    public class UserFontApplier : IDisposable
    {
        /***************************************************************/
        public static string ToolFont
        {
            // ToolFont is static and is read only during construction, so it must be set before an
            // instance is created. Null skips the lookup entirely, and an empty string leaves no
            // family chosen.
            get; set;
        }

        public void Dispose()
        {
            if (pfc != null)
            {
                pfc.Dispose();
            }
        }

        /***************************************************************/

        internal UserFontApplier()
        {
            initPfc();
        }
        
        /// <summary>
        /// フォントコレクションを生成して指定のフォントを探す
        /// </summary>
        private void initPfc()
        {
            // Returning here leaves pfc null, which Dispose allows for.
            if (pfc != null || ToolFont == null)
            {
                return;
            }
            pfc = new PrivateFontCollection();
            var ass = Assembly.GetEntryAssembly();
            // When there is no entry assembly, as when code runs inside a designer host,
            // useFontFamily stays null and setFont changes nothing.
            if (ass == null)//アプリケーション外で実行
            {
                return;
            }

            foreach (var a in pfc.Families)
            {
                Console.WriteLine(a.Name);
            }

            if (ToolFont != "")
            {
                foreach (var a in pfc.Families)
                {
                    // The name comparison is exact and case-sensitive, and the first match wins.
                    if (a.Name == ToolFont)
                    {
                        this.useFontFamily = a;
                        break;
                    }
                }
                if(useFontFamily == null)
                {
                    // Installed system fonts are the fallback when the name was not found above.
                    using (InstalledFontCollection ifc = new InstalledFontCollection())
                    {
                        foreach (var a in ifc.Families)
                        {
                            if (a.Name == ToolFont)
                            {
                                this.useFontFamily = a;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses depth first, so a container's children are set before the container, and parent
        /// itself is set last.
        /// </summary>
        internal void setControlFont(Control parent)
        {
            foreach (Control control in parent.Controls)
            {

                if (control.Controls.Count > 0)
                {
                    setControlFont(control);
                    setFont(control);
                }
                else
                {
                    setFont(control);
                }
            }
            setFont(parent);
        }

        private void setFont(Control control)
        {
            if (useFontFamily != null)
            {
                // Only the family changes, since the size comes from the control's current
                // SizeInPoints: a 9 pt control stays 9 pt.
                control.Font = new Font(useFontFamily, control.Font.SizeInPoints);
                if (control is ListView lv)
                {
                    for (int i = 0; i < lv.Items.Count; i++)
                    {
                        // ListView items carry their own Font, so each is set separately, using
                        // the control's size as already updated above.
                        lv.Items[i].Font = new Font(useFontFamily, control.Font.SizeInPoints);
                    }
                }
            }
        }

        private PrivateFontCollection pfc;
        private FontFamily useFontFamily;
    }
}
