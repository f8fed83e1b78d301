/*
 * Holds an indexed-colour image as one palette byte per pixel. Lock copies a rectangle into a Lua
 * table that packs six pixels per integer, and Unlock writes such a table back. SetPixel, Clear
 * and Unlock record the area they touched through MarkDirty. GetTexture later converts just that
 * area through the sprite palette and uploads it, so changes reach the texture only after it runs.
 */
using Franca;
using Franca.Collections;
using KeraLua;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalsaFen.MiniGames {
	public class SoftSurf:IDisposable {

		public enum Mode {
			ReadWrite = 0,
			Read = 1,
			Write = 2
		}

		public int Width {
			get;
			private set;
		}
		public int Height {
			get;
			private set;
		}
		public int Stride {
			get;
			private set;
		}

		private byte[] data;

		private bool disposedValue;
		private Texture texture;

		public SoftSurf(int width, int height, int clearColor = -1) {
			if(width<=0||height<=0) {
				throw new Exception("software surface width and height must be greater than zero");
			}
			Width = width;
			Height = height;
			// Width is rounded up to a multiple of six so that six-pixel groups from a full-width
			// lock fit inside a row, then to a multiple of four for Clear's int writes; a width of
			// 13 gives 18, then 20.
			Stride = Calc.Ceiling(Calc.Ceiling(Width / 6.0) * 6/4.0)*4;
			data = new byte[Stride * Height];
			// Zero or negative skips the fill; the new array already holds zeros and nothing is
			// marked dirty.
			if(clearColor>0) {
				Clear(clearColor);
			}

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetPixel(int x, int y) {
			if(x<0||x>=Width||y<0||y>=Height) {
				return 0;
			}
			return data[y*Stride + x];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetPixel(int x, int y, int color) {
			if(x < 0 || x >= Width || y < 0 || y >= Height) {
				return;
			}
			data[y * Stride + x] = (byte)(color & 0xff);
			MarkDirty(new Rectangle(x, y, 1, 1));
		}

		public unsafe void Clear(int color) {
			color &= 0xff;
			int fill = color | color << 8 | color << 16 | color << 24;
			// Stride is a multiple of four, so this count covers every byte with no remainder.
			int numC = (Stride * Height) / 4;

			fixed(byte* ptr = data) {
				int* pI = (int*)ptr;
				for(int i = 0; i < numC; i++) {
					*pI++ = fill;
				}
			}

			MarkDirty(new Rectangle(0, 0, Width, Height));
		}

		/// <summary>
		/// Anything missing or unrecognised, including the number 0, yields ReadWrite. Unlock
		/// passes nargs 0 and index -1, so the check passes and the value on top of the stack is
		/// read.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Mode GetMode(Lua lua, int nargs, int index) {
			if(nargs >= index) {
				if(lua.IsNumber(index)) {
					double dbl = lua.ToNumber(index);
					if(dbl == (double)Mode.Read) {
						return Mode.Read;
					}else if(dbl == (double)Mode.Write) {
						return Mode.Write;
					}
				}else if(lua.IsString(index)) {
					string name = lua.ToString(index);
					if(name == "r" || name == "R") {
						return Mode.Read;
					} else if(name == "w" || name == "W") {
						return Mode.Write;
					}
				}
			}
			return Mode.ReadWrite;
		}

		/// <summary>
		/// Takes four integers x, y, w, h, or the whole surface if any of them is missing; Lock
		/// clips the result.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Rectangle GetSource(Lua lua, int nargs, int index) {
			if(nargs >= index+3) {
				int x = (int)lua.ToInteger(index);
				int y = (int)lua.ToInteger(index+1);
				int w = (int)lua.ToInteger(index+2);
				int h = (int)lua.ToInteger(index+3);
				return new Rectangle(x, y, w, h);
			}
			return new Rectangle(0, 0, Width, Height);
		}

		/// <summary>
		/// Bytes past the row's stride end read as 0, so a packed group that runs off a row never
		/// takes pixels from the next row.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int ByteAt(int i, int end) {
			return i < end ? data[i] : 0;
		}

		/// <summary>
		/// Writes past the row end are dropped for the same reason, so a group never spills into
		/// the next row.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void PutByte(int i, int end, byte b) {
			if(i < end) {
				data[i] = b;
			}
		}

		/// <summary>
		/// Called from Lua with the mode at argIndex and an optional x, y, w, h after it. Returns
		/// one table with mode, x, y, width, height, stride and count, where stride is ceil(width /
		/// 6). A width of 10 and height of 3 give stride 2 and count 6. Pixel entries are filled
		/// only in Read and ReadWrite modes.
		/// </summary>
		public int Lock(IntPtr state, int argIndex) {
			Lua lua = Lua.FromIntPtr(state);
			int nargs = lua.GetTop();
			var mode = GetMode(lua, nargs, argIndex);
			var src = GetSource(lua, nargs, argIndex + 1);
			src = Rectangle.Intersect(new Rectangle(0, 0, Width, Height), src);

			int newStride = Calc.Ceiling(src.Width / 6.0);

			lua.CreateTable(src.Height * newStride, 6);

			lua.PushInteger((long)mode);
			lua.SetField(-2, "mode");
			lua.PushInteger(src.Left);
			lua.SetField(-2, "x");
			lua.PushInteger(src.Top);
			lua.SetField(-2, "y");
			lua.PushInteger(src.Width);
			lua.SetField(-2, "width");
			lua.PushInteger(src.Height);
			lua.SetField(-2, "height");
			lua.PushInteger(newStride);
			lua.SetField(-2, "stride");
			lua.PushInteger(src.Height*newStride);
			lua.SetField(-2, "count");

			if(mode == Mode.Read || mode == Mode.ReadWrite) {
				//populate the table ^-^
				for(int y = src.Top; y < src.Bottom; y++) {
					int si = y * Stride + src.Left;
					int rowEnd = (y + 1) * Stride;
					int ti = (y - src.Top) * newStride;
					for(int x = 0; x < newStride; x++) {
						// The leftmost pixel goes in the lowest byte; entries are keyed from 0 as
						// row * stride + column.
						long value = (long)(ByteAt(si++, rowEnd) | ByteAt(si++, rowEnd) << 8 | ByteAt(si++, rowEnd) << 16 | ByteAt(si++, rowEnd) << 24);
						value |= (long)ByteAt(si++, rowEnd) << 32;
						value |= (long)ByteAt(si++, rowEnd) << 40;
						lua.PushInteger(value);
						lua.SetInteger(-2, ti++);
					}
				}
			}

			// Leaves the table as the only value on the stack, which is the single return value.
			lua.Insert(1);
			lua.Pop(lua.GetTop() - 1);
			return 1;
		}

		/// <summary>
		/// Reads the table from stack slot 2. A table in Read mode changes nothing. Otherwise its
		/// header fields give the target rectangle, which is clipped to the surface, and its own
		/// stride sets how many integers make up one row.
		/// </summary>
		public int Unlock(IntPtr state, int argIndex) {
			Lua lua = Lua.FromIntPtr(state);
			int nargs = lua.GetTop();
			lua.GetField(2, "mode");
			Mode mode = GetMode(lua, 0, -1);
			lua.Pop(1);

			if(mode == Mode.Read) {
				return 0;
			}

			lua.GetField(2, "x");
			int x = (int)lua.ToInteger(-1);
			lua.Pop(1);
			lua.GetField(2, "y");
			int y = (int)lua.ToInteger(-1);
			lua.Pop(1);
			lua.GetField(2, "width");
			int w = (int)lua.ToInteger(-1);
			lua.Pop(1);
			lua.GetField(2, "height");
			int h = (int)lua.ToInteger(-1);
			lua.Pop(1);

			if(w <= 0 || h <= 0) {
				return 0;
			}

			lua.GetField(2, "stride");
			int stride = (int)lua.ToInteger(-1);
			lua.Pop(1);

			Rectangle dest = new Rectangle(x, y, w, h);
			dest = Rectangle.Intersect(new Rectangle(0, 0, Width, Height), dest);

			for(int y2 = dest.Top; y2 < dest.Bottom; y2++) {
				int di = y2 * Stride + dest.Left;
				int rowEnd = (y2 + 1) * Stride;
				int ti = (y2 - dest.Top) * stride;
				for(int x2 = 0; x2 < stride; x2++) {
					// Entries that are not numbers still skip six pixels so later entries stay
					// aligned; the pushed value is popped either way.
					if(lua.GetInteger(2, ti++) == LuaType.Number) {
						var value = lua.ToInteger(-1);
						PutByte(di++, rowEnd, (byte)(value & 0xff));
						PutByte(di++, rowEnd, (byte)((value & 0xff00) >> 8));
						PutByte(di++, rowEnd, (byte)((value & 0xff0000) >> 16));
						PutByte(di++, rowEnd, (byte)((value & 0xff000000) >> 24));
						PutByte(di++, rowEnd, (byte)((value & 0xff00000000) >> 32));
						PutByte(di++, rowEnd, (byte)((value & 0xff0000000000) >> 40));
					} else {
						di += 6;
					}
					lua.Pop(1);
				}
			}

			MarkDirty(dest);

			return 0;
		}

		/// <summary>
		/// The area changed since the last upload; a Width of zero means nothing is pending.
		/// </summary>
		private Rectangle dirty;

		private ByteArray rgbaBytes;

		/// <summary>
		/// Creates the texture on the first call. The sprite batch is made inactive whenever a
		/// texture is created or updated, and a clean surface that already has a texture returns at
		/// once.
		/// </summary>
		public Texture GetTexture(MiniGame context) {

			if(texture == null || dirty.Width != 0) {
				context.GetBatch(SpriteBatchState.Inactive);
			}

			if(texture == null) {
				rgbaBytes = new ByteArray(Stride * 4 * Height);
				texture = new Texture(Width, Height, false);
			}

			if(dirty.Width != 0) {
				if(CanvasPixelData.InternalLayout==CanvasPixelDataInternalLayout.BGRA) {
					// Dirty rows are packed tightly from buffer offset 0: a 3 by 2 area fills the
					// first 24 bytes, and UpdateRegion then places them at the dirty rectangle.
					int b = 0;
					for(int y = dirty.Top; y < dirty.Bottom; y++) {
						int i = y * Stride + dirty.Left;
						for(int x = 0; x < dirty.Width; x++) {
							Color c = Sprites.Palette.GetColor(data[i++]);
							rgbaBytes[b++] = c.B;
							rgbaBytes[b++] = c.G;
							rgbaBytes[b++] = c.R;
							rgbaBytes[b++] = c.A;
						}
					}
				} else {
					unsafe {
						fixed(byte* ptr = (byte[])rgbaBytes.UnderlyingObject) {
							int* pi = (int*)ptr;
							for(int y = dirty.Top; y < dirty.Bottom; y++) {
								int i = y * Stride + dirty.Left;
								for(int x = 0; x < dirty.Width; x++) {
									Color c = Sprites.Palette.GetColor(data[i++]);
									*pi++ = c.Packed;
								}
							}
						}
					}
				}
				texture.UpdateRegion(rgbaBytes, dirty.Left, dirty.Top, dirty.Width, dirty.Height);
				dirty = Rectangle.Empty;
			}
			

			return texture;
		}

		/// <summary>
		/// Grows the area to the bounding box of both: a pending (2,2,1,1) plus (5,0,1,1) gives
		/// left 2, top 0, right 6, bottom 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void MarkDirty(Rectangle rect) {
			if(dirty.Width != 0) {
				dirty = Rectangle.FromLTRB(
					Math.Min(dirty.Left, rect.Left),
					Math.Min(dirty.Top, rect.Top),
					Math.Max(dirty.Right, rect.Right),
					Math.Max(dirty.Bottom, rect.Bottom)
				);
			} else {
				dirty = rect;
			}
		}

		protected virtual void Dispose(bool disposing) {
			if(!disposedValue) {
				if(disposing) {
					if(texture != null) {
						texture.Dispose();
					}
				}
				disposedValue = true;
			}
		}

		public void Dispose() {
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
