/*
 * Queues GPU particles on the CPU and draws them all in one call. AddSprite and AddBurst write
 * each particle as four vertices into a small staging array, and Flush copies that run into the
 * vertex buffer at the ring slot where it began. Draw then flushes, sets the effect's transform
 * and time, and draws every slot of the ring. Particles carry their spawn time and motion rather
 * than being updated on the CPU, so AddTime must advance the shared time value. Buffers are
 * created by the first Draw, and a run flushed before then is dropped.
 */
using System;
using System.Runtime.InteropServices;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
	// GPU particle rendering. Each particle is written as a four-vertex quad into
	// a ring of MaxParticles slots in a dynamic vertex buffer. The shader expands
	// and animates the quads, and the whole ring is drawn with one indexed call.
	internal static class ParticleBatch
	{
		/// <summary>
		/// Pack = 1 with the offsets below gives a 52-byte vertex. Position.Z holds the spawn time,
		/// Data holds the velocity, acceleration and size, and Corner holds the corner sign,
		/// lifetime and spin.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct ParticleVertex : IVertexType
		{
			public Vector3 Position;
			public Vector4 Data;
			public Vector4 Corner;
			public Color Tint;
			public Color SecondaryTint;
			VertexDeclaration IVertexType.VertexDeclaration
			{
				get
				{
					return Declaration;
				}
			}
			public static readonly VertexDeclaration Declaration = new VertexDeclaration(new VertexElement[5]
			{
				new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
				new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
				new VertexElement(28, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement(44, VertexElementFormat.Color, VertexElementUsage.Color, 0),
				new VertexElement(48, VertexElementFormat.Color, VertexElementUsage.Color, 1)
			});
		}

		private const int MaxParticles = 30000;
		/// <summary>
		/// Holds 256 particles (1024 vertices) before AddSprite has to flush.
		/// </summary>
		private static readonly ParticleVertex[] staging = new ParticleVertex[1024];
		private static readonly Random random = new Random();
		private static DynamicVertexBuffer vertexBuffer;
		private static IndexBuffer indexBuffer;
		private static Effect effect;
		private static EffectParameter transformParameter;
		private static EffectParameter timeParameter;
		/// <summary>
		/// The next ring slot, in 0..29999. It wraps to 0 only after a flush.
		/// </summary>
		private static int nextSlot;
		private static float time;
		/// <summary>
		/// The number of particles staged but not yet copied. batchStart is the ring slot of the
		/// first of them.
		/// </summary>
		private static int pendingCount;
		private static int batchStart;

		// Sets the particle effect. Passing null disables GPU particle drawing.
		//    effect             = the loaded Effect
		//    transformParameter = its view-projection parameter
		//    timeParameter      = its time parameter
		public static void SetEffect(Effect particleEffect)
		{
			effect = particleEffect;
			transformParameter = particleEffect?.Parameters[StringTable.TransformParameterName()];
			timeParameter = particleEffect?.Parameters[StringTable.TimeParameterName()];
		}

		// Advances the time value stamped on new particles and fed to the effect.
		public static void AddTime(float seconds)
		{
			time += seconds;
		}

		public static bool IsAvailable
		{
			get
			{
				return effect != null;
			}
		}

		public static int Capacity
		{
			get
			{
				return 30000;
			}
		}

		private static void EnsureBuffers(GraphicsDevice device)
		{
			if (vertexBuffer != null)
			{
				return;
			}
			// 120000 vertices = 30000 particles * 4, zero-filled once so every slot holds defined
			// data before it is first written.
			vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.Declaration, 120000, BufferUsage.WriteOnly);
			vertexBuffer.SetData(new ParticleVertex[120000]);
			int[] indices = new int[180000];
			for (int particle = 0; particle < 30000; particle++)
			{
				int vertex = particle * 4;
				int index = particle * 6;
				// Two triangles per quad, (0,1,2) and (0,2,3), matching the corner order AddSprite
				// writes.
				indices[index] = vertex;
				indices[index + 1] = vertex + 1;
				indices[index + 2] = vertex + 2;
				indices[index + 3] = vertex;
				indices[index + 4] = vertex + 2;
				indices[index + 5] = vertex + 3;
			}
			// Uses 32-bit indices because vertex numbers reach 119999, beyond the 16-bit range.
			indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
			indexBuffer.SetData(indices);
		}

		private static void Flush()
		{
			if (pendingCount == 0)
			{
				return;
			}
			if (vertexBuffer == null)
			{
				pendingCount = 0;
				return;
			}
			int stride = ParticleVertex.Declaration.VertexStride;
			// Byte offset of the run's first vertex: batchStart 100 with stride 52 starts at
			// 20800. A run never spans the wrap point because AddSprite flushes before nextSlot
			// resets.
			vertexBuffer.SetData(batchStart * 4 * stride, staging, 0, pendingCount * 4, stride, SetDataOptions.NoOverwrite);
			pendingCount = 0;
		}

		public static void AddSprite(Vector2 position, Vector2 velocity, float acceleration, float size, float lifetime, float spin, Color tint, Color secondaryTint)
		{
			if (size <= 0f || lifetime <= 0f)
			{
				return;
			}
			if (IsoGrid.ExternalProjectorEnabled)
			{
				GameSession.GetInstance()?.GetParticleSystem()?.SpawnGpuRedirect(position, velocity, size, lifetime, tint);
				return;
			}
			Vector2 screen = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(position.X, position.Y) : position;
			// Flushes when the staging array is full, and the next particle then starts a new run
			// at the current slot.
			if (pendingCount * 4 >= staging.Length)
			{
				Flush();
			}
			if (pendingCount == 0)
			{
				batchStart = nextSlot;
			}
			int first = pendingCount * 4;
			Vector3 origin = new Vector3(screen, time);
			Vector4 data = new Vector4(velocity.X, velocity.Y, acceleration, size);
			for (int corner = 0; corner < 4; corner++)
			{
				staging[first + corner].Position = origin;
				staging[first + corner].Data = data;
				staging[first + corner].Tint = tint;
				staging[first + corner].SecondaryTint = secondaryTint;
			}
			staging[first].Corner = new Vector4(-1f, -1f, lifetime, spin);
			staging[first + 1].Corner = new Vector4(1f, -1f, lifetime, spin);
			staging[first + 2].Corner = new Vector4(1f, 1f, lifetime, spin);
			staging[first + 3].Corner = new Vector4(-1f, 1f, lifetime, spin);
			pendingCount++;
			nextSlot++;
			// At the end of the ring the staged run is flushed before nextSlot wraps to 0, so each
			// run stays contiguous in the buffer.
			if (nextSlot >= 30000)
			{
				Flush();
				nextSlot = 0;
			}
		}

		public static void AddBurst(Vector2 position, int count, Color tint, Color secondaryTint, float minSpeed, float maxSpeed, float minSize, float maxSize, float minLifetime, float maxLifetime, float acceleration)
		{
			for (int i = 0; i < count; i++)
			{
				// Uniform direction with the vertical speed scaled by 0.6. Spin is uniform in [-3,
				// 3).
				float angle = (float)(random.NextDouble() * Math.PI * 2.0);
				float speed = minSpeed + (float)random.NextDouble() * (maxSpeed - minSpeed);
				Vector2 velocity = new Vector2(MathF.Cos(angle) * speed, MathF.Sin(angle) * speed * 0.6f);
				AddSprite(position, velocity, acceleration, minSize + (float)random.NextDouble() * (maxSize - minSize), minLifetime + (float)random.NextDouble() * (maxLifetime - minLifetime), ((float)random.NextDouble() - 0.5f) * 6f, tint, secondaryTint);
			}
		}

		public static void Draw(GraphicsDevice device, GameCamera camera, int width, int height)
		{
			if (effect == null || camera == null)
			{
				return;
			}
			EnsureBuffers(device);
			Flush();
			// Top-left origin with y pointing down, matching screen pixels. The camera transform
			// is applied first.
			Matrix projection = Matrix.CreateOrthographicOffCenter(0f, width, height, 0f, 0f, 1f);
			transformParameter?.SetValue(camera.Transform * projection);
			timeParameter?.SetValue(time);
			device.BlendState = BlendState.Additive;
			device.DepthStencilState = DepthStencilState.None;
			device.RasterizerState = RasterizerState.CullNone;
			device.SetVertexBuffer(vertexBuffer);
			device.Indices = indexBuffer;
			effect.CurrentTechnique.Passes[0].Apply();
			// 60000 triangles cover all 30000 slots, including those written in earlier frames.
			device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 60000);
			device.SetVertexBuffer(null);
		}
	}
}
