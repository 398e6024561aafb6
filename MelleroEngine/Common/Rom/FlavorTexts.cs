using System.Collections.Generic;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The numbered flavor texts of a cast, item or skill; text 0 is the description. Reading past
    /// the end gives "", writing past the end grows the list.
    /// </summary>
    public class FlavorTexts
    {
        public List<string> texts = new List<string>();

        public int Count => texts.Count;

        public string this[int index]
        {
            get { return index >= 0 && index < texts.Count ? texts[index] : ""; }
            set
            {
                while (texts.Count <= index)
                    texts.Add("");
                texts[index] = value ?? "";
            }
        }
    }
}
