using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CustomModel
{
    /// <summary>
    /// Ignores existingInstance, so each load builds a new model, and all the parsing is left to
    /// the internal CustomModel constructor.
    /// </summary>
    public class CustomModelReader : ContentTypeReader<CustomModel>
    {
        protected override CustomModel Read(ContentReader input, CustomModel existingInstance)
        {
            return new CustomModel(input);
        }
    }

    public class CollisionModelReader : ContentTypeReader<CollisionModel>
    {
        protected override CollisionModel Read(ContentReader input, CollisionModel existingInstance)
        {
            CollisionModel model = new CollisionModel();
            // ReadObject looks up the registered reader for each value type, so every CollisionBox
            // entry is parsed by CollisionBoxReader below.
            model.models = input.ReadObject<Dictionary<string, CollisionModel.CollisionBox>>();
            return model;
        }
    }

    public class CollisionBoxReader : ContentTypeReader<CollisionModel.CollisionBox>
    {
        protected override CollisionModel.CollisionBox Read(ContentReader input, CollisionModel.CollisionBox existingInstance)
        {
            CollisionModel.CollisionBox cb = new CollisionModel.CollisionBox();
            cb.Bounds = input.ReadObject<BoundingBox[]>();
            return cb;
        }
    }

    public class CustomModel
    {
        public ModelPart[] modelParts;
        /// <summary>
        /// Reads the stream in a fixed order: a part count, then for each part its index array, a
        /// vertex count, a position, normal and texture coordinate per vertex, and finally a shared
        /// Effect reference. The writer must use the same order.
        /// </summary>
        internal CustomModel(ContentReader input)
        {
            int count = input.ReadInt32();
            modelParts = new ModelPart[count];
            for (int i = 0; i < count; i++)
            {
                modelParts[i] = new ModelPart();
                modelParts[i].Indicies = input.ReadObject<int[]>();
                int vcount = input.ReadInt32();
                modelParts[i].Vertices = new VertexPositionNormalTexture[vcount];
                for (int j = 0; j < vcount; j++)
                {
                    modelParts[i].Vertices[j] = new VertexPositionNormalTexture();
                    modelParts[i].Vertices[j].Position = input.ReadVector3();
                    modelParts[i].Vertices[j].Normal = input.ReadVector3();
                    modelParts[i].Vertices[j].TextureCoordinate = input.ReadVector2();
                }
                // A per-iteration local is captured, not modelParts[i]. The shared-resource
                // callback can run after the loop has finished, when i would equal count.
                ModelPart part = modelParts[i];
                // Part.Effect stays null until the content manager resolves the shared Effect and
                // calls this callback.
                input.ReadSharedResource<Effect>(v => part.Effect = v);
            }
        }

        public class ModelPart
        {
            public int[] Indicies;
            public VertexPositionNormalTexture[] Vertices;
            public Effect Effect;
        }
    }

    public class CollisionModel
    {
        public Dictionary<string, CollisionBox> models;
        public class CollisionBox
        {
            public BoundingBox[] Bounds;
        }
    }
}
