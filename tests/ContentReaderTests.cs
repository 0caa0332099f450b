/*
 * Builds XNB files byte by byte and loads them through MonoGame's ContentManager, checking that
 * the collision and model readers rebuild the expected names, boxes, vertices, indices and
 * effects. Each reader list becomes the file's type reader table. The bodies pick readers by their
 * position in that table plus one, because XNB reserves 0 for null. The model test needs a live
 * graphics device, so it loads through a Game, while the other tests use a bare ContentManager.
 */
using System.IO;
using CustomModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    public class ContentReaderTests
    {
        /// <summary>
        /// Order matters: the bodies below write 4 for CollisionBoxReader and 5 for the BoundingBox
        /// array reader, so inserting or reordering an entry shifts every index they write.
        /// </summary>
        static readonly string[] CollisionReaders =
        {
            "CustomModel.CollisionModelReader, CustomModel",
            "Microsoft.Xna.Framework.Content.DictionaryReader`2[[System.String, mscorlib],[CustomModel.CollisionModel+CollisionBox, CustomModel]]",
            "Microsoft.Xna.Framework.Content.StringReader",
            "CustomModel.CollisionBoxReader, CustomModel",
            "Microsoft.Xna.Framework.Content.ArrayReader`1[[Microsoft.Xna.Framework.BoundingBox, Microsoft.Xna.Framework]]",
            "Microsoft.Xna.Framework.Content.BoundingBoxReader",
        };

        /// <summary>
        /// The model body writes 1 for the model, 2 before each index array and 4 before each
        /// shared effect; index 3 is never written directly.
        /// </summary>
        static readonly string[] ModelReaders =
        {
            "CustomModel.CustomModelReader, CustomModel",
            "Microsoft.Xna.Framework.Content.ArrayReader`1[[System.Int32, mscorlib]]",
            "Microsoft.Xna.Framework.Content.Int32Reader",
            "Microsoft.Xna.Framework.Content.BasicEffectReader",
        };

        /// <summary>
        /// A box is an object with its own reader index, followed by a uint-counted array.
        /// BoundingBox is a value type, so its elements go out bare, six floats each: min x, y, z,
        /// then max x, y, z.
        /// </summary>
        static void WriteCollisionBox(BinaryWriter w, params float[][] boxes)
        {
            w.Write7BitEncodedInt(4); // CollisionBoxReader
            w.Write7BitEncodedInt(5); // ArrayReader<BoundingBox>
            w.Write((uint)boxes.Length);
            foreach (float[] box in boxes)
                XnbFile.WriteVector(w, box);
        }

        [Fact]
        public void CollisionModelLoadsEveryNameAndBox()
        {
            string folder = XnbFile.NewFolder();
            // 1 selects the model reader and 2 the dictionary reader. The int 2 is the entry
            // count, and each entry is a reader-3 string key followed by its box object. "body"
            // gets two boxes and "head" gets one, and the file declares no shared resources.
            XnbFile.Write(folder, "collision", CollisionReaders, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                w.Write(2);
                w.Write7BitEncodedInt(3);
                w.Write("body");
                WriteCollisionBox(w, new float[] { -1, -2, -3, 1, 2, 3 }, new float[] { 0, 0, 0, 4, 5, 6 });
                w.Write7BitEncodedInt(3);
                w.Write("head");
                WriteCollisionBox(w, new float[] { -0.5f, 3, -0.5f, 0.5f, 4, 0.5f });
            });
            // The folder is the root directory, so "collision" resolves to the collision.xnb
            // written above.
            var content = new ContentManager(new GameServiceContainer(), folder);

            CollisionModel model = content.Load<CollisionModel>("collision");

            Assert.Equal(2, model.models.Count);
            Assert.Equal(new[] { new BoundingBox(new Vector3(-1, -2, -3), new Vector3(1, 2, 3)), new BoundingBox(Vector3.Zero, new Vector3(4, 5, 6)) },
                model.models["body"].Bounds);
            Assert.Equal(new[] { new BoundingBox(new Vector3(-0.5f, 3, -0.5f), new Vector3(0.5f, 4, 0.5f)) }, model.models["head"].Bounds);
        }

        [Fact]
        public void MissingAssetThrowsContentLoadException()
        {
            // A fresh empty folder guarantees that no missing.xnb exists.
            var content = new ContentManager(new GameServiceContainer(), XnbFile.NewFolder());

            Assert.Throws<ContentLoadException>(() => content.Load<CollisionModel>("missing"));
        }

        [Fact]
        public void CustomModelLoadsPartsWithTheirOwnEffects()
        {
            // Part 0 is one triangle over three vertices. Part 1 is two triangles, and its index 3
            // needs the fourth vertex that part 1 receives.
            int[][] indices = { new[] { 0, 1, 2 }, new[] { 2, 1, 0, 0, 2, 3 } };
            float[][] colours = { new float[] { 1, 0, 0 }, new float[] { 0, 0, 1 } };
            string folder = XnbFile.NewFolder();
            // Two shared resources follow the primary object: the two effects, red first and then
            // blue.
            XnbFile.Write(folder, "model", ModelReaders, 2, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write(2);
                // Each part writes its index array, a vertex count of part + 3, and eight floats
                // per vertex (position, normal, texture coordinate). It ends with a shared
                // resource reference, also counted from 1, so part 0 points at the first effect
                // and part 1 at the second.
                for (int part = 0; part < 2; part++)
                {
                    w.Write7BitEncodedInt(2);
                    w.Write((uint)indices[part].Length);
                    foreach (int index in indices[part])
                        w.Write(index);
                    w.Write(part + 3);
                    for (int v = 0; v < part + 3; v++)
                        XnbFile.WriteVector(w, part, v, 10 * part + v, 0, 1, part, v * 0.25f, 1 - part);
                    w.Write7BitEncodedInt(part + 1);
                }
                foreach (float[] colour in colours)
                {
                    // Each shared effect carries reader index 4, then a texture reference string,
                    // the diffuse colour, emissive and specular colours, specular power 16, alpha
                    // 1 and a vertex colour flag.
                    w.Write7BitEncodedInt(4);
                    w.Write("");
                    XnbFile.WriteVector(w, colour);
                    XnbFile.WriteVector(w, 0, 0, 0, 1, 1, 1, 16, 1);
                    w.Write(false);
                }
            });

            // A BasicEffect needs a GraphicsDevice, so the device is created before loading.
            // game.Content shares the game's services, where the GraphicsDeviceManager is
            // registered.
            using (var game = new Game())
            {
                var manager = new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)manager).CreateDevice();
                game.Content.RootDirectory = folder;

                CustomModel.CustomModel model = game.Content.Load<CustomModel.CustomModel>("model");

                Assert.Equal(2, model.modelParts.Length);
                for (int part = 0; part < 2; part++)
                {
                    CustomModel.CustomModel.ModelPart modelPart = model.modelParts[part];
                    Assert.Equal(indices[part], modelPart.Indicies);
                    Assert.Equal(part + 3, modelPart.Vertices.Length);
                    for (int v = 0; v < part + 3; v++)
                    {
                        Assert.Equal(new Vector3(part, v, 10 * part + v), modelPart.Vertices[v].Position);
                        Assert.Equal(new Vector3(0, 1, part), modelPart.Vertices[v].Normal);
                        Assert.Equal(new Vector2(v * 0.25f, 1 - part), modelPart.Vertices[v].TextureCoordinate);
                    }
                    // The effects are read after the parts, yet each part must end up with the
                    // colour its reference picked.
                    Assert.Equal(new Vector3(colours[part][0], colours[part][1], colours[part][2]), ((BasicEffect)modelPart.Effect).DiffuseColor);
                }
            }
        }
    }
}
