using System;
using System.Collections.Generic;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// An icon sheet: an image cut into DivideX by DivideY icons.
    /// </summary>
    public class Icon : ResourceItem
    {
        public class Ref
        {
            public Guid guId;
            public int x;
            public int y;

            public Ref() { }

            public Ref(Guid guId)
            {
                this.guId = guId;
            }

            public Ref(Guid guId, int x, int y) : this(guId)
            {
                this.x = x;
                this.y = y;
            }
        }

        static readonly Guid sSystemIconGuid = new Guid("ee379aa0-cc30-4d1f-897f-e6771cd9ef3d");

        // Old system icon sheets and the sheet that took their place (the system sheet kept its Guid).
        public static readonly Dictionary<Guid, Guid> SystemIconReplaceDic = new Dictionary<Guid, Guid>
        {
            { sSystemIconGuid, sSystemIconGuid },
        };

        public int DivideX;
        public int DivideY;
        public int Width;
        public int Height;

        public string SourcePath => path;

        public void SetSize(System.Drawing.Image image)
        {
            Width = image.Width;
            Height = image.Height;
        }
    }
}
