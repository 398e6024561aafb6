/*
 * Static helpers with no state of their own beyond two read-only tables: editor version
 * comparison, save-slot date text, status arithmetic, invariant parsing, frame-rate easing, screen
 * projection, equipment-slot mapping, map lookup, binary reading and formula handling. The formula
 * path has two steps: ParseFormula cuts text into words, and SortToRPN reorders those words into
 * postfix order for evaluation from a stack. getSaveDate formats what getSaveDateTime reads.
 * getScreenPos runs the private transform helper twice, first with the view matrix and then with
 * the projection matrix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using SharpZalvabexMath;

namespace Mellero.Common
{
    public static class Util
    {
        /// <summary>
        /// A four-part version number; isLowerEditorVersion compares its parts from Major to
        /// Branch.
        /// </summary>
        public class EditorVersion
        {
            /// <summary>
            /// Passing a catalog's lastEditorVersion and this value to isLowerEditorVersion tells
            /// whether the data was saved by a lower version.
            /// </summary>
            public static readonly EditorVersion Current = new EditorVersion(1, 16, 0, 0);

            public int Major, Middle, Minor, Branch;

            public EditorVersion(int major, int middle, int minor, int branch)
            {
                Major = major;
                Middle = middle;
                Minor = minor;
                Branch = branch;
            }

            // Data no editor has saved yet carries no version.
            public bool IsNewData => Major == 0 && Middle == 0 && Minor == 0 && Branch == 0;
        }

        /// <summary>
        /// Min falls to the default branch of CalcStatusChangeValue, so it yields 0 there.
        /// </summary>
        public enum StatusChangeType
        {
            Min,
            Fixed,
            Percent,
        }

        /// <summary>
        /// Thin wrappers over System.IO calls that add no checks of their own.
        /// </summary>
        public static class @file
        {
            public static bool exists(string path)
            {
                return File.Exists(path);
            }

            /// <summary>
            /// The caller owns the returned reader and must dispose it; the StreamReader
            /// constructor throws when the file is missing.
            /// </summary>
            public static StreamReader getStreamReader(string path, Encoding encoding)
            {
                return new StreamReader(path, encoding);
            }

            public static string getDirName(string path)
            {
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Compares with min first, so when min is above max a low value still gets min; for
        /// example Clamp(5, 10, 0) gives 10.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            var tmp = a;
            a = b;
            b = tmp;
        }

        public static EditorVersion getLastEditorVersion(Catalog catalog)
        {
            return catalog.lastEditorVersion;
        }

        public static bool isLowerEditorVersion(EditorVersion version, EditorVersion than)
        {
            var a = new[] { version.Major, version.Middle, version.Minor, version.Branch };
            var b = new[] { than.Major, than.Middle, than.Minor, than.Branch };
            for (int i = 0; i < 4; i++)
                if (a[i] != b[i])
                    return a[i] < b[i];
            return false;
        }

        // The date a save slot was written, or null when the slot is empty.
        public static DateTime? getSaveDateTime(int index)
        {
            return GameDataManager.ReadSaveDate(index);
        }

        // The slot's save date as text, "" for an empty slot.
        public static string getSaveDate(int index, bool withTime = true)
        {
            var date = getSaveDateTime(index);
            if (date == null)
                return "";
            // With the invariant culture, the / placeholder prints as a slash whatever the system
            // locale uses as its date separator.
            return date.Value.ToString(withTime ? "yyyy/MM/dd HH:mm" : "yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        public static Stream getFileStream(string path)
        {
            // Returns null instead of throwing when the file is missing; the caller must dispose
            // the opened stream.
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        /// <summary>
        /// Fixed replaces the value with param. Percent takes param percent of current with integer
        /// division, so current 37 and param 50 give 18, and negative results truncate toward zero.
        /// </summary>
        public static int CalcStatusChangeValue(int current, int param, StatusChangeType type)
        {
            switch (type)
            {
                case StatusChangeType.Fixed:
                    return param;
                case StatusChangeType.Percent:
                    return current * param / 100;
                default:
                    return 0;
            }
        }

        public static float Parse(string text)
        {
            // A dot is always the decimal separator here; text that is not a number throws.
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // The fraction of the way to cover in elapsed seconds when rate is covered each 1/60 second.
        public static float Attenuation(float rate, float elapsed)
        {
            // Compounds the per-frame rate over elapsed*60 frames. For example, rate 0.1 over 1/30
            // second gives 1 - 0.9^2 = 0.19, the same result as two separate 1/60 steps.
            return 1 - (float)Math.Pow(1 - rate, elapsed * 60);
        }

        public static void UnionRectangleF(ref RectangleF? rect, RectangleF other)
        {
            // A null rect takes other as it is; otherwise rect grows to cover both.
            rect = rect.HasValue ? RectangleF.Union(rect.Value, other) : other;
        }

        // Drops the folders of source paths, so logs do not show where the program was built.
        public static string SanitizeBuildPath(string msg)
        {
            return Regex.Replace(msg, @"(?:[A-Za-z]:)?[\\/][^\s:*?""<>|]*[\\/]([^\\/\s]+\.cs)", "$1");
        }

        public static uint[] createColorBuffer(Bitmap image)
        {
            // Pixels are stored row by row at index y*Width+x as ARGB values.
            var buffer = new uint[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    buffer[y * image.Width + x] = (uint)image.GetPixel(x, y).ToArgb();
            return buffer;
        }

        /// <summary>
        /// The script an event page's auto walk runs, in parallel and over again: a step of its
        /// move type within area (max X, min X, min Z, max Z, in cells) showing motion, then a
        /// pause of moveTiming frames. RANDOM is the one move type that walks.
        /// </summary>
        public static Script createMoveScript(Event.MoveType moveType, int moveTiming, int[] area, string motion)
        {
            var script = new Script { trigger = Script.Trigger.COMMON_AUTO };
            var walk = new Script.Command { type = Script.Command.FuncType.WALK };
            // Attributes are pushed in this order: move type, a false flag, the area limits as
            // given, then the motion name.
            walk.pushAttr((int)Script.Command.MoveType.Random);
            walk.pushAttr(false);
            foreach (var limit in area)
                walk.pushAttr(limit);
            walk.pushAttr(motion);
            script.commands.Add(walk);
            var wait = new Script.Command { type = Script.Command.FuncType.WAIT };
            wait.pushAttr(moveTiming);
            wait.pushAttr(1);
            script.commands.Add(wait);
            return script;
        }

        /// <summary>
        /// Copies the components one for one from the XNA vector type into the math library's type.
        /// </summary>
        public static SharpZalvabexMath.Vector3 ToZalvabexVector(Microsoft.Xna.Framework.Vector3 v)
        {
            return new SharpZalvabexMath.Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Multiplies a row vector by the matrix (v times m), so with w 1 the m30 to m32 row adds
        /// translation; it returns a new array and leaves v unchanged.
        /// </summary>
        static float[] transform(float[] v, Matrix4 m)
        {
            return new[]
            {
                v[0] * m.m00 + v[1] * m.m10 + v[2] * m.m20 + v[3] * m.m30,
                v[0] * m.m01 + v[1] * m.m11 + v[2] * m.m21 + v[3] * m.m31,
                v[0] * m.m02 + v[1] * m.m12 + v[2] * m.m22 + v[3] * m.m32,
                v[0] * m.m03 + v[1] * m.m13 + v[2] * m.m23 + v[3] * m.m33,
            };
        }

        // The screen pixel a world position is seen at (origin top left).
        public static void getScreenPos(Matrix4 projection, Matrix4 view, SharpZalvabexMath.Vector3 pos, out int x, out int y, int screenWidth, int screenHeight)
        {
            // The point is given w 1 and passes through view first, then projection.
            var clip = transform(transform(new[] { pos.x, pos.y, pos.z, 1 }, view), projection);
            // Dividing by w gives normalized coordinates from -1 to 1, which are mapped to pixels;
            // y is flipped so +1 is the top row. For example, an x of 0 on a 640-wide screen gives
            // 320. Points outside the view give values off the screen and are not clamped.
            x = (int)((clip[0] / clip[3] * 0.5f + 0.5f) * screenWidth);
            y = (int)((0.5f - clip[1] / clip[3] * 0.5f) * screenHeight);
        }

        // The equipment slot an item list of this kind shows.
        public static NItem.EquipPos ItemTypeToEquipPos(ItemType type)
        {
            // ARMOR4 maps to the ring slot and ARMOR_ALL to the whole-body slot; every type not
            // listed falls back to HAND1.
            switch (type)
            {
                case ItemType.SHIELD:
                    return NItem.EquipPos.Shield;
                case ItemType.HELMET:
                    return NItem.EquipPos.Head;
                case ItemType.ARMOR:
                    return NItem.EquipPos.Cloth;
                case ItemType.ARMOR4:
                    return NItem.EquipPos.Ring;
                case ItemType.ACCESSORY:
                    return NItem.EquipPos.Accessorie;
                case ItemType.ARMOR_ALL:
                    return NItem.EquipPos.BODY;
                default:
                    return NItem.EquipPos.HAND1;
            }
        }

        // The first map that places the event.
        public static Map searchEventContainsMap(Catalog catalog, Guid eventGuid)
        {
            // Scans maps in the order getFiltered returns them and stops at the first match; it
            // returns null when no map holds the event.
            return catalog.getFiltered<Map>().FirstOrDefault(x => x.events.Any(e => e.guId == eventGuid));
        }

        public static Guid readGuid(BinaryReader reader)
        {
            // ReadBytes returns fewer than 16 bytes near the end of the stream, and the Guid
            // constructor then throws.
            return new Guid(reader.ReadBytes(16));
        }

        public static bool isEndOfStream(BinaryReader reader)
        {
            // Position and Length throw on a base stream that cannot seek.
            return reader.BaseStream.Position >= reader.BaseStream.Length;
        }

        // Splits a formula into numbers, names (such as a.hp), operators, brackets and commas.
        public static List<string> ParseFormula(string formula)
        {
            // Numbers allow one decimal part but no sign, so a minus is always its own word.
            // Characters that match nothing, such as spaces, are dropped. For example, "max(a.hp,
            // 10)*2" gives max ( a.hp , 10 ) * 2.
            return Regex.Matches(formula, @"\d+(?:\.\d+)?|[A-Za-z_][A-Za-z0-9_.]*|[-+*/%(),]")
                .Cast<Match>().Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Words equal to one of these are treated by SortToRPN as functions, never as operands.
        /// </summary>
        static readonly string[] sFunctions = { "min", "max", "clamp", "rand" };

        // Orders formula words for evaluation from a stack (shunting-yard); functions take their
        // bracketed arguments, * / % bind tighter than + -.
        public static List<string> SortToRPN(List<string> words)
        {
            var output = new List<string>();
            var ops = new Stack<string>();
            // Rank 0 means the word is not a binary operator; numbers and names go straight to
            // output, and function names stop the popping loop below.
            Func<string, int> rank = op => op == "+" || op == "-" ? 1 : op == "*" || op == "/" || op == "%" ? 2 : 0;
            foreach (var word in words)
            {
                if (sFunctions.Contains(word) || word == "(")
                    ops.Push(word);
                else if (word == "," || word == ")")
                {
                    // A comma or closing bracket flushes operators back to the nearest open
                    // bracket; a comma leaves that bracket on the stack for the next argument.
                    while (ops.Count > 0 && ops.Peek() != "(")
                        output.Add(ops.Pop());
                    // A closing bracket is dropped, and a function name under it is emitted right
                    // after its arguments. For example, max ( a.hp , 10 ) * 2 becomes a.hp 10 max
                    // 2 *.
                    if (word == ")" && ops.Count > 0)
                    {
                        ops.Pop();
                        if (ops.Count > 0 && sFunctions.Contains(ops.Peek()))
                            output.Add(ops.Pop());
                    }
                }
                else if (rank(word) > 0)
                {
                    // Popping equal ranks first makes operators left-associative, so a - b - c
                    // becomes a b - c -.
                    while (ops.Count > 0 && rank(ops.Peek()) >= rank(word))
                        output.Add(ops.Pop());
                    ops.Push(word);
                }
                else
                    output.Add(word);
            }
            // Operators left on the stack are emitted in stack order.
            while (ops.Count > 0)
                output.Add(ops.Pop());
            // Open brackets left over from unbalanced input are removed instead of being emitted.
            output.RemoveAll(x => x == "(");
            return output;
        }
    }
}
