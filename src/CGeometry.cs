/*
 * Builds a 4096-entry sine table for one full turn, where index i stands for PI*i/2048 radians;
 * for example, index 1024 holds Sin(PI/2) = 1.
 */
using UnityEngine;
	public class CGeometry
	{
		public static float[] Sinus = new float[I_2PI];
		
		public const int I_PI = 2048;
        public const int I_2PI = 4096;
        public const int I_HalfPI = 1024;


        public CGeometry()
        { }

        // Fills the table once, before the first lookup (CMat3D.GetSin/GetCos).
        static CGeometry()
        {
            new CGeometry().Init();
        }

		public void Init()
		{
			for (int i = 0; i < I_2PI; i++)
				Sinus[i] = Mathf.Sin(Mathf.PI * i / (float)I_PI);
		}
	}
