// Stand-in for OpenGL (the OpenGl.Gl / OpenGl.Glu bindings the Yanesdk game SDK ships). The OpenGL
// renderer is not rebuilt here: every function does nothing, and the constants keep their OpenGL
// values. So particles and 3D models compute but are not seen.
using System;

namespace OpenGl
{
	public static class Gl
	{
		public const uint GL_ONE = 1;
		public const uint GL_QUADS = 0x0007;
		public const uint GL_DEPTH_BUFFER_BIT = 0x00000100;
		public const uint GL_GREATER = 0x0204;
		public const uint GL_GEQUAL = 0x0206;
		public const uint GL_DST_COLOR = 0x0306;
		public const uint GL_DEPTH_TEST = 0x0B71;
		public const uint GL_ALPHA_TEST = 0x0BC0;
		public const uint GL_UNSIGNED_INT = 0x1405;
		public const uint GL_FLOAT = 0x1406;
		public const uint GL_MODELVIEW = 0x1700;
		public const uint GL_PROJECTION = 0x1701;
		public const uint GL_VERTEX_ARRAY = 0x8074;
		public const uint GL_TEXTURE_COORD_ARRAY = 0x8078;

		public static void glAlphaFunc(uint func, float refValue) { }
		public static void glBlendFunc(uint sfactor, uint dfactor) { }
		public static void glClear(uint mask) { }
		public static void glClearDepth(double depth) { }
		public static void glColor3d(double r, double g, double b) { }
		public static void glColorPointer(int size, uint type, int stride, IntPtr pointer) { }
		public static void glDepthFunc(uint func) { }
		public static void glDepthRange(double near, double far) { }
		public static void glDisable(uint cap) { }
		public static void glDisableClientState(uint array) { }
		public static void glDrawElements(uint mode, int count, uint type, IntPtr indices) { }
		public static void glEnable(uint cap) { }
		public static void glEnableClientState(uint array) { }
		public static void glLoadIdentity() { }
		public static void glMatrixMode(uint mode) { }
		public static void glOrtho(double left, double right, double bottom, double top, double near, double far) { }
		/// <summary>
		/// An empty matrix stack goes unnoticed here; OpenGL would record GL_STACK_UNDERFLOW for a
		/// pop with nothing pushed.
		/// </summary>
		public static void glPopMatrix() { }
		public static void glPushMatrix() { }
		public static void glRotatef(float angle, float x, float y, float z) { }
		public static void glScalef(float x, float y, float z) { }
		public static void glTexCoordPointer(int size, uint type, int stride, IntPtr pointer) { }
		public static void glTranslatef(float x, float y, float z) { }
		public static void glVertexPointer(int size, uint type, int stride, IntPtr pointer) { }
	}

	public static class Glu
	{
		public static void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ) { }
		public static void gluPerspective(double fovy, double aspect, double zNear, double zFar) { }
	}
}
