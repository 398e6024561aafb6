using Microsoft.Xna.Framework;
using SharpBrimeTix;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.Resource;

#if DEBUG
using Mellero.Common.GameData;
#endif

#if WIN
using Resource = Mellero.Common.Resource;
#endif

namespace Mellero.Engine
{
    public delegate void MapDrawCallBack(Render scn);
}
