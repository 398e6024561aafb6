using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mellero.Common.Resource;
using Mellero.Engine;
using SharpBrimeTix;
using Texture = Mellero.Common.Resource.Texture;
using Xunit;
using static Mellero.Tests.GameMainTests;
using KeyCode = Mellero.Engine.BindPropertyGenerator.KeyCode;

namespace Mellero.Tests
{
    // The sample's Garden (through the gate on the Village's cell (1, 0)): its map objects, the
    // gardener, the sky and the snow. The sample's files are found from its folder, as the player
    // runs it.
    public class MediaTests : IDisposable
    {
        readonly string cwd = Directory.GetCurrentDirectory();

        public MediaTests()
        {
            Directory.SetCurrentDirectory(GameFolder());
            game = SampleGame();
            // The hero walks up from (1.5, 2.5) onto the gate and comes out at (2.5, 2.5) below the gardener.
            Press(game, KeyCode.UpArrow, 40);
            scene = game.mapScene;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(cwd);
        }

        readonly GameMain game;
        readonly MapScene scene;

        object mapObject(string name)
        {
            return scene.mapDrawer.MapObjects.First(x => x.mo?.name == name).minst;
        }

        static object field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(obj);
        }

        static void assertAt(SharpZalvabexMath.Matrix4 m, float x, float y, float z)
        {
            var t = m.translation();
            Assert.Equal(new[] { x, y, z }, new[] { t.x, t.y, t.z });
        }

        [Fact]
        public void MapObjectsGetTheirDrawablesWhereTheMapPutsThemAndTheBrookIsHeardByDistance()
        {
            Assert.Equal("Garden", scene.map.name);
            var statue = (ModelInstance)mapObject("Statue");
            assertAt(statue.getPhysicsObject().getNodeWorldMatrix(null), 0.5f, 0, 0.5f);
            var spray = (ParticleInstance)mapObject("Fountain spray");
            Assert.True(spray.playing);
            assertAt(spray.posture, 1.5f, 0, 0.5f);
            var scarecrow = ((MapBillboard)mapObject("Scarecrow")).getBillboardChar();
            Assert.Equal("wait", scarecrow.playing);
            assertAt(scarecrow.getPhysicsObject().getNodeWorldMatrix(null), 3.5f, 0, 0.5f);
            assertAt(((MapSprite)mapObject("Flag")).getPhysicsObject().getNodeWorldMatrix(null), 4.5f, 0, 0.5f);
            Assert.IsType<MapLive2D>(mapObject("Spirit"));
            // The video stand-in opens the clip, which ends at once and starts over: the plane shows it.
            var screen = (BillboardChar)field(mapObject("Screen"), "_plane");
            Assert.True(screen.visible && screen.textures.ContainsKey("movie"));

            // The brook at (4.5, 0, 3.5) plays where it stands, heard the softer the farther the hero is.
            var brook = SharpZalvabexAudio.Sound.sPlaying.Last(x => x.is3D);
            Assert.Equal(new[] { 4.5f, 0, 3.5f }, new[] { brook.position.x, brook.position.y, brook.position.z });
            Func<double> heard = () => 1 / Math.Sqrt(Math.Pow(4.5 - scene.hero.pos.X, 2) + Math.Pow(3.5 - scene.hero.pos.Z, 2));
            Assert.Equal(heard(), brook.volume, 4);
            var before = brook.volume;
            Press(game, KeyCode.RightArrow, 20);
            Assert.Equal(heard(), brook.volume, 4);
            Assert.True(brook.volume > before);
        }

        [Fact]
        public void TheGardenerShowsAsABillboardAndTalksWithHisFace()
        {
            var gardener = scene.mapCharList.First(x => x.Name == "Gardener");
            var sheet = ((MapBillboard)gardener.drawable).getBillboardChar();
            Assert.Equal("Blank", game.catalog.getItemFromGuid(sheet.motions["wait"].texture).name);
            Assert.Equal("wait", sheet.playing);
            assertAt(sheet.getPhysicsObject().getNodeWorldMatrix(null), 2.5f, 0, 1.5f);
            // The water's splash is ready to be stepped on, in both variants.
            var splash = (SoundResource)game.catalog.getFilteredItemList(typeof(SoundResource), true).First(x => x.name == "Splash");
            Assert.True(Audio.GetSeId(splash, false) >= 0 && Audio.GetSeId(splash, true) >= 0);

            Press(game, KeyCode.Z);
            Assert.Contains("The flowers love the snow.", Graphics.TakeDrawnText());
            var face = scene.faceView.a;
            Assert.Equal("Gardener face", game.catalog.getItemFromGuid(face.graphic).name);
            Assert.True(face.model.visible);
            // The face stands on the dialogue layout's left character node, at (40, 300).
            assertAt(face.model.getPhysicsObject().getNodeWorldMatrix(null), 40, 300, 0);
            Press(game, KeyCode.Z);
            for (int i = 0; i < 5; i++)
                game.Step();
            Assert.False(scene.faceView.a.visible);
        }

        [Fact]
        public void TheSkyFollowsTheHeroTheSnowFallsThereAndTheWaterChipAnimates()
        {
            Press(game, KeyCode.LeftArrow);
            var hero = scene.hero.pos;
            var sky = ((List<ModelInstance>)field(scene.mapDrawer.skyDrawer, "skyModelList")).Single();
            var m = sky.getPhysicsObject().getNodeWorldMatrix(null);
            assertAt(m, hero.X, 0, hero.Z);
            Assert.Equal(10, m.getScale().x, 4);
            var snow = (ParticleInstance)field(field(scene.mapDrawer, "envEffect"), "env");
            Assert.True(snow.playing);
            assertAt(snow.posture, hero.X, hero.Y, hero.Z);
            // A condition whose effect is a particle shows it at the hero.
            var condition = new Mellero.Common.Rom.Condition { effect = game.catalog.getFilteredItemList(typeof(MapObject), true).First(x => x.name == "Fountain spray").guId };
            scene.hero.addEffectDrawer(condition);
            scene.hero.drawConditionEffect(scene.CurrentPP, scene.CurrentVV);
            var effect = (ParticleInstance)field(scene.hero.getConditionEffectDrawer(condition), "instance");
            Assert.True(effect.playing);
            assertAt(effect.posture, hero.X, hero.Y, hero.Z);
            // What the hero sees is explored; the menu's two mini maps show the Garden.
            Assert.True(game.data.party.IsMapChipVisible(scene.map, 2, 0));
            Press(game, KeyCode.X);
            var nodes = scene.menuWindow.mainMenu.LayoutDrawer.ParseNodes().OfType<TextPanel>()
                .SelectMany(x => ((AbstractRenderObject)field(x, "specialTextRenderer")).Children).ToList();
            Assert.Contains("MiniMapRenderer", nodes.Select(x => x.GetType().Name));
            var miniMap = nodes.Single(x => x.GetType().Name == "MiniMapRenderer2");
            var mapTexture = ((Texture)field(miniMap, "mapTexture")).getTexture();
            Assert.Equal(new[] { 5, 4 }, new[] { mapTexture.getWidth(), mapTexture.getHeight() });
            Press(game, KeyCode.X);

            // Water is the second chip: its frames (1 by 2 pixels) step every half second into slot 1.
            for (int i = 0; i < 40; i++)
                game.Step();
            var water = scene.mapDrawer.terrain.chipSetInfo.chipVariations[1];
            var texture = scene.mapDrawer.terrain.mapColTexture;
            for (int i = 0; i < 100 && texture.lastStore == null; i++)
                Thread.Sleep(20);
            Thread.Sleep(50);
            Assert.Equal(new[] { 66, 0, 66, 66, 0, water.frame * 66 }, texture.lastStore);
        }

        [Fact]
        public void AThumbnailIsTheGraphicRenderedInAViewOfItsSize()
        {
            var graphic = game.catalog.getFilteredItemList(typeof(MapObject), true).First(x => x.name == "Gardener sheet");
            var info = ThumbnailManager.CreateThumbnail(64, 48, graphic.guId, false);
            var texture = info.GetTexture().getTexture();
            Assert.Equal(new[] { 64, 48 }, new[] { texture.getWidth(), texture.getHeight() });
            Assert.Equal("wait", ((MapBillboard)field(info, "drawable")).getBillboardChar().playing);
            ThumbnailManager.ReleaseThumbnail(info);
            Assert.Null(info.GetTexture());

            // Sprites ease linearly, or hold the start value when they name no interpolation.
            Assert.Equal(15, new NSpriteInterpolate(NSprite.InterpolateType.Linear).GetResult(1, 2, 10, 20));
            Assert.Equal(10, new NSpriteInterpolate(0).GetResult(1, 2, 10, 20));
            Assert.Equal(20, new NSpriteInterpolate(0).GetResult(2, 2, 10, 20));
        }
    }
}
