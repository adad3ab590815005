/*
 * Draws a ModelData mesh from its unmanaged vertex, index, optional color and optional
 * texture-coordinate arrays. It applies a position, three rotations and a scale, with depth
 * testing on and alpha testing set to drop fragments whose alpha is 0. Both matrices are pushed
 * and popped, and the states and arrays it enables are turned off again, leaving GL as it found it
 * apart from the current color, which is set to white.
 */
using System;
using OpenGl;

namespace ab2
{
	internal class Draw3D : DrawBase
	{
		private ModelData m_model;

		private float[,] a_vtx;

		private uint[] a_idx;

		private int m_z;

		private int m_num;

		private float m_ax;

		private float m_ay;

		private float m_az;

		private float m_sx;

		private float m_sy;

		private float m_sz;

		public Draw3D(ModelData m, int x, int y, int z, float ax, float ay, float az, float sx, float sy, float sz)
		{
			m_model = m;
			m_x = x;
			m_y = y;
			m_z = z;
			m_ax = ax;
			m_ay = ay;
			m_az = az;
			m_sx = sx;
			m_sy = sy;
			m_sz = sz;
		}

		public override unsafe void Draw()
		{
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			Gl.glEnable(Gl.GL_ALPHA_TEST);
			Gl.glAlphaFunc(Gl.GL_GREATER, 0f);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// An 800×600 orthographic volume with top 0 and bottom 600, so y grows downward as in
			// 2D screen coordinates.
			Gl.glOrtho(0.0, 800.0, 600.0, 0.0, 0.1, 4000.0);
			Glu.gluLookAt(0.0, 0.0, 1000.0, 0.0, 0.0, -1.0, 0.0, 1.0, 0.0);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// GL applies these to vertices in reverse: scale first, then z, y and x rotation, then
			// the translation.
			Gl.glTranslatef(m_x, m_y, m_z);
			Gl.glRotatef(m_ax, 1f, 0f, 0f);
			Gl.glRotatef(m_ay, 0f, 1f, 0f);
			Gl.glRotatef(m_az, 0f, 0f, 1f);
			Gl.glScalef(m_sx, m_sy, m_sz);
			int colDim = m_model.GetColDim();
			// The color array is used only when the model has both a color dimension and a color
			// buffer; the same test below turns it off.
			if (colDim != 0 && m_model.GetColor() != null)
			{
				Gl.glEnableClientState(32886u);
				Gl.glColorPointer(colDim, Gl.GL_FLOAT, 0, (IntPtr)m_model.GetColor());
			}
			// Texturing needs both a texture-coordinate count and a buffer; binding goes through
			// the model's texture.
			if (m_model.GetTexNum() != 0 && m_model.GetTexVertex() != null)
			{
				m_model.Bind();
				Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
				Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, (IntPtr)m_model.GetTexVertex());
			}
			if (m_model.GetBlend() == Blend.ADD)
			{
				CAb2System.GetScr().BlendAddColorAlpha();
			}
			Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, (IntPtr)m_model.GetVertex());
			Gl.glDrawElements(4u, m_model.GetIndexNum(), Gl.GL_UNSIGNED_INT, (IntPtr)m_model.GetIndex());
			if (colDim != 0 && m_model.GetColor() != null)
			{
				Gl.glDisableClientState(32886u);
			}
			if (m_model.GetTexNum() != 0 && m_model.GetTexVertex() != null)
			{
				m_model.Unbind();
				Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
			}
			Gl.glColor3d(1.0, 1.0, 1.0);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glDisable(Gl.GL_ALPHA_TEST);
		}
	}
}
