/*
 * Defines 2D and 3D points that are changed in place by scaling about an anchor point and by
 * shifting, and in 3D also by rotation about an anchor. Each point then projects itself to integer
 * screen coordinates in rx and ry, with Y flipped so that larger Y moves up from the centre (cnx,
 * cny).
 */
using System;

namespace TalviMex.Control {
	public class Vertex2D {
		public double X;
		public double Y;
		public int rx;
		public int ry;
		public Vertex2D (double x, double y) {
			X = x;
			Y = y;
		}
		public void Scale (double sx, double sy, Vertex2D a) {
			X = a.X + (X - a.X) * sx;
			Y = a.Y + (Y - a.Y) * sy;
		}
		public void Transpose (int incX, int incY) {
			X = X + incX;
			Y = Y + incY;
		}
		public void Perspective (int cnx, int cny) {
			rx = Convert.ToInt32 (cnx + X);
			ry = Convert.ToInt32 (cny - Y);
		}
	}

	public class Vertex3D {
		public double X;
		public double Y;
		public double Z;
		public int rx;
		public int ry;
		public Vertex3D (double x, double y, double z) {
			X = x;
			Y = y;
			Z = z;
		}
		/// <summary>
		/// Rotates about X, then Y, then Z using precomputed sines and cosines; Temp holds each new
		/// coordinate until its partner is computed from the old value.
		/// </summary>
		public void Rotate (double sinX, double cosX, double sinY, double cosY, double sinZ, double cosZ, Vertex3D a) {
			double Temp = a.Y + (Y - a.Y) * cosX - (Z - a.Z) * sinX;
			Z = a.Z + (Y - a.Y) * sinX + (Z - a.Z) * cosX;
			Y = Temp;
			Temp = a.X + (X - a.X) * cosY + (Z - a.Z) * sinY;
			Z = a.Z - (X - a.X) * sinY + (Z - a.Z) * cosY;
			X = Temp;
			Temp = a.X + (X - a.X) * cosZ - (Y - a.Y) * sinZ;
			Y = a.Y + (X - a.X) * sinZ + (Y - a.Y) * cosZ;
			X = Temp;
		}
		public void Scale (double sx, double sy, double sz, Vertex3D a) {
			X = a.X + (X - a.X) * sx;
			Y = a.Y + (Y - a.Y) * sy;
			Z = a.Z + (Z - a.Z) * sz;
		}
		public void Transpose (double incX, double incY, double incZ) {
			X = X + incX;
			Y = Y + incY;
			Z = Z + incZ;
		}
		/// <summary>
		/// Example: with dist 100, a point at Z=100 gives di=2, so X=50 lands at cnx+25.
		/// </summary>
		public void Perspective (int cnx, int cny, int dist) {
			double di = Z / dist + 1;
			rx = (int) (cnx + X / di);
			ry = (int) (cny - Y / di);
		}
	}
}
