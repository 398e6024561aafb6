using BririVan;
using Mellero.Engine;

namespace SamplePlugin
{
    /// <summary>
    /// The village lamp: it flickers when the hero, facing it, presses the decide key, and its
    /// event lights it through Light, which counts the lightings in the variable lampLit.
    /// </summary>
    public class Lamp : BakinObject
    {
        HelperClass helper = new HelperClass();

        public override void Start()
        {
            helper.PushLog("The lamp is on the map.", sourceName);
        }

        public override void Update()
        {
            if (mapScene.playerLocked <= 0 && helper.ActionButtonPressed() && mapScene.hero.collisionStatus.talkableChrList.Contains(mapChr))
                mapScene.ShowToast("The lamp flickers.");
        }

        [BakinFunction(Description = "Lights the lamp once more.")]
        public void Light()
        {
            var system = mapScene.owner.data.system;
            system.SetVariable("lampLit", system.GetVariable("lampLit") + 1);
            helper.PushLog("The lamp is lit.", sourceName);
        }

        public override void Destroy()
        {
            helper.PushLog("The lamp leaves the map.", sourceName);
        }
    }
}
