using System;

namespace ab2 {
	public partial class ScriptDraw {
		// Loads the image the filename constructor names into the texture it created.
		public void Load(string filename) {
			p_texture.Load(filename);
		}
	}
}
