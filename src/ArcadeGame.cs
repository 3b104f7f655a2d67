namespace GameRoom
{
	/// <summary>
	/// One game on the cabinet. Arcade zeroes Score and clears Over, calls Start, then Tick and
	/// Draw every frame until the game sets Over.
	/// </summary>
	internal abstract class ArcadeGame
	{
		/// <summary>Shared by all the games.</summary>
		protected static readonly System.Random Rng = new System.Random();

		/// <summary>Menu name, also the key of the game's high score.</summary>
		public abstract string Title { get; }
		/// <summary>Hint text shown beside the screen while playing.</summary>
		public abstract string Controls { get; }
		public int Score { get; set; }
		public bool Over { get; set; }

		public abstract void Start();
		public abstract void Tick(float dt, Pad pad);
		/// <summary>Draws the whole frame into Pix.</summary>
		public abstract void Draw();
	}

	/// <summary>
	/// This frame's buttons, filled by Arcade.ReadPad: L R U D are held, Lp Rp Up Dp pressed this
	/// frame, A is Space pressed and Ah Space held, B the second button pressed.
	/// </summary>
	internal struct Pad
	{
		public bool L, R, U, D;
		public bool Lp, Rp, Up, Dp;
		public bool A, Ah, B;
	}
}
