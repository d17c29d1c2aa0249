/// <summary>
/// Factory for the interchangeable random sources; every type shares the same
/// IRandomNumberGenerator surface.
/// </summary>
public sealed class RandomNumberGeneratorFactory
{

	/// <summary>
	/// Returns null for any type not listed in the switch.
	/// </summary>
	public static IRandomNumberGenerator CreateRandomNumberGenerator(RandomNumberGeneratorType type)
	{
	    IRandomNumberGenerator randomNumberGenerator = null;
		switch( type )
		{
			case RandomNumberGeneratorType.System:
				randomNumberGenerator = new SystemRandomNumberGenerator();
				break;
			case RandomNumberGeneratorType.Unity:
				randomNumberGenerator = new UnityRandomNumberGenerator();
				break;
			case RandomNumberGeneratorType.Static:
				randomNumberGenerator = new StaticRandomNumberGenerator();
				break;
			case RandomNumberGeneratorType.MersenneTwister:
				randomNumberGenerator = new MersenneTwisterNumberGenerator();
				break;
			default:
				break;
		}

		return randomNumberGenerator;
	}


	/// <summary>
	/// Derived generators supply only Seed, Rand and RandFloat; the ranges and vector helpers here
	/// are built on those three.
	/// </summary>
	internal abstract class AbstractRandomNumberGenerator : IRandomNumberGenerator
	{
		public abstract int Seed
		{
			get;
			set;
		}

		public abstract int Rand
		{
			get;
		}

		public abstract float RandFloat
		{
			get;
		}

		public virtual int Range(int min, int max)
		{
			// An empty or reversed range returns min rather than taking a modulo by zero or a
			// negative span.
			if( min >= max )
				return min;

			int result = Rand;
			// Example: min 5, max 8, Rand 10 gives 10 % 3 + 5 = 6; max itself is never returned
			// while Rand is non-negative.
			result = (result % (max-min)) + min;

			return result;
		}

		public virtual float Range(float min, float max)
		{
			if( min >= max )
				return min;

			float result = RandFloat;
			// Example: min 2, max 6, RandFloat 0.25 gives 4 * 0.25 + 2 = 3.
			result = (max-min)*result + min;

			return result;
		}

		/// The sphere is centered in local space. Max radius is 1.
		/// Example: myTransform.position = Random.insideUnitSphere * 5.0f;
		public UnityEngine.Vector3 InsideUnitSphere
		{
			get
			{
				float max = 6.28318548f; // 0 to 360 in radians - entire rotational space

				float phi = Range(0f, max);
				float theta = UnityEngine.Mathf.Acos(Range(-1f, 1f));
				float x = UnityEngine.Mathf.Sin(theta)*UnityEngine.Mathf.Cos(phi);
				float y = UnityEngine.Mathf.Sin(theta)*UnityEngine.Mathf.Sin(phi);
				float z = UnityEngine.Mathf.Cos(theta);
				return new UnityEngine.Vector3(x,y,z) * UnityEngine.Mathf.Pow(Range(0f, 1f), 1f/3f);
			}
		}

		/// A random point on a sphere of radius 1 (RO).
		/// Example:  myTransform.position = Random.onUnitSphere * 5.0f; 
		public UnityEngine.Vector3 OnUnitSphere
		{
			get
			{
				float ranX = Range(-1.0f, 1.0f);
				float ranY = Range(-1.0f, 1.0f);
				float ranZ = Range(-1.0f, 1.0f);
				UnityEngine.Vector3 v = new UnityEngine.Vector3( ranX, ranY, ranZ );
				v.Normalize();

				return v;
			}
		}

		/// Returns a random point inside a circle with radius 1 (RO).
		/// Example: Vector2 randomThreeByThreeSquare = Random.insideUnitCircle * 3;
		public UnityEngine.Vector2 InsideUnitCircle
		{
			get
			{
				float angle = Range(0f, 6.28318548f); // entire angle of a circle

				float x = UnityEngine.Mathf.Cos(angle);
				float y = UnityEngine.Mathf.Sin(angle);
				return new UnityEngine.Vector2(x,y) * UnityEngine.Mathf.Sqrt(Range(0f, 1f));
			}
		}

	}

	internal class UnityRandomNumberGenerator : IRandomNumberGenerator
	{
		public int Seed
		{
			get { return UnityEngine.Random.seed;}
			// This reseeds the engine's shared generator, so it also changes what every other
			// UnityEngine.Random caller gets.
			set { UnityEngine.Random.seed = value;}
		}

		public int Rand
		{
			get
			{
				// for matching the other rand generators, we need to duplicate their behaviour 
				// unity random both produce float values between [0,1)
				// NET and Mersenne produce values up to 2,147,483,647
				// Scaling by int.MaxValue puts Rand in the same non-negative int span as the other
				// generators.
				return (int)(UnityEngine.Random.value * int.MaxValue);
			}
		}

		public float RandFloat
		{
			get
			{
				return UnityEngine.Random.value;
			}
		}

		public int Range(int min, int max)
		{
			// The engine's int Range excludes max, as the base Range does; its float Range can
			// return max.
			return UnityEngine.Random.Range(min,max);
		}

		public float Range(float min, float max)
		{
			return UnityEngine.Random.Range(min,max);
		}

		/// The sphere is centered in local space. Max radius is 1.
		/// Example: myTransform.position = Random.insideUnitSphere * 5.0f;
		public UnityEngine.Vector3 InsideUnitSphere
		{
			get
			{
				return UnityEngine.Random.insideUnitSphere;
			}
		}

		/// A random point on a sphere of radius 1 (RO).
		/// Example:  myTransform.position = Random.onUnitSphere * 5.0f; 
		public UnityEngine.Vector3 OnUnitSphere
		{
			get
			{
				return UnityEngine.Random.onUnitSphere;
			}
		}

		/// Returns a random point inside a circle with radius 1 (RO).
		/// Example: Vector2 randomThreeByThreeSquare = Random.insideUnitCircle * 3;
		public UnityEngine.Vector2 InsideUnitCircle
		{
			get
			{
				return UnityEngine.Random.insideUnitCircle;
			}
		}

	}

	internal class SystemRandomNumberGenerator : RandomNumberGeneratorFactory.AbstractRandomNumberGenerator
	{
		private int _seed;

		// TACTIC: we want to create a new system instance with each seed
		private System.Random _rand;

		public SystemRandomNumberGenerator()
		{
			// Two instances created within the same tick count start from the same seed and give
			// identical sequences.
			Seed = System.Environment.TickCount;
		}

		public override int Seed
		{
			get { return _seed;}
			set
			{
				_seed = value;
				// A fresh System.Random per seed means setting the same seed again replays the
				// same sequence.
				_rand = new System.Random(_seed);
			}
		}

		public override int Rand
		{
			get
			{
				return _rand.Next();
			}
		}

		public override float RandFloat
		{
			get
			{
				return (float)_rand.NextDouble();
			}
		}

	}

	/// <summary>
	/// Fixed source for tests: the Seed value is what every draw returns.
	/// </summary>
	internal class StaticRandomNumberGenerator : RandomNumberGeneratorFactory.AbstractRandomNumberGenerator
	{
		private int _rand;

		public StaticRandomNumberGenerator()
		{
		}

		public override int Seed
		{
			get { return _rand;}
			set
			{
				_rand = value;
			}
		}

		public override int Rand
		{
			get
			{
				// Nothing advances here, so every draw repeats the seed.
				return _rand;
			}
		}

		public override float RandFloat
		{
			get
			{
				// Example: seed 25 gives 0.25; seed 150 clamps to 1, and a negative seed clamps to
				// 0.
				float result = 0.01f*_rand;
				result = UnityEngine.Mathf.Min(1f,result);
				result = UnityEngine.Mathf.Max(0f,result);
				return result;
			}
		}

		public override int Range(int min, int max)
		{
			if( min >= max )
				return min;

			int range = max-min;
			// Example: seed 7 in [0, 5) gives 7 % 5 + 0 = 2.
			return (Rand % range)+min;
		}

		public override float Range(float min, float max)
		{
			return (max-min)*RandFloat + min;
		}
	}

	internal class MersenneTwisterNumberGenerator : RandomNumberGeneratorFactory.AbstractRandomNumberGenerator
	{
		// http://en.wikipedia.org/wiki/Mersenne_twister

		const int N = 624;
		const int M = 397;
		const ulong MATRIX_A = 0x9908b0df;		// 0x9908b0df Constant vector a
		const ulong UMASK = 0x80000000;			// 0x80000000 most significant w-r bits
		const ulong LMASK = 0x7fffffff;			// 0x7fffffff least significant r bits

		ulong[] state = new ulong[N];           // Initialising with seed

		int next = 0;		                    // Current state
		int left = 1;			                // Numbers left until new state

		int _seed;

		public MersenneTwisterNumberGenerator()
		{
			Seed = System.Environment.TickCount;
		}

		static ulong MIXBITS(ulong u, ulong v)
		{
			return ((u & UMASK) | (v & LMASK));
		}

		static ulong TWIST(ulong u, ulong v)
		{
			return ((MIXBITS(u,v) >> 1) ^ ((v&1)==1 ? MATRIX_A : 0 ));
		}

		void InitGenRand(ulong s)
		{
			// set initial seeds to an array that is n x w-r bits
			state[0]= s & 0xffffffff;
			for (int a = 1; a < N; a++)
			{
				// The uint cast already keeps each word to 32 bits; the mask below restates that.
				state[a] = (uint)(1812433253 * (state[a-1] ^ (state[a-1] >> 30)) + (ulong)a);

				// mask off bits above 32 for 64 bits systems
				//	just use 32 for convenience

				state[a] &= 0xffffffff;
			}
			// Setting left to 1 makes the next draw regenerate the whole state before reading it.
			left = 1;
		}

		void InitByArray(ulong[] initKey, int keyLength)
		{
			InitGenRand(19650218);

			int i = 1;
			int j = 0;
			int k = (N>keyLength ? N : keyLength);
			for (; k != 0; k--)
			{
				state[i] = (state[i] ^ ((state[i-1] ^ (state[i-1] >> 30)) * 1664525u))
					+ initKey[j] + (ulong)j;

				state[i] &= 0xffffffff;
				i++;
				j++;
				if (i>=N)
				{
					state[0] = state[N-1];
					i=1;
				}

				if (j>=keyLength)
				{
					j=0;
				}
			}

			for (k=N-1; k != 0; k--)
			{
				state[i] = (state[i] ^ ((state[i-1] ^ (state[i-1] >> 30)) * 1566083941u))
					- (ulong)i;
				state[i] &= 0xffffffff;
				i++;
				if (i>=N)
				{
					state[0] = state[N-1];
					i=1;
				}
			}

			state[0] = UMASK;
			left = 1;
		}

		void NextState()
		{
			int i = 0;

			left = N;
			next = 0;

			// The first loop runs 227 times (N - M) for i 0..226, reading ahead at i + M; the
			// second runs 396 times for i 227..622, reading words already rewritten at i - N + M.
			int j = 228;
			while( (--j) != 0)
			{
				state[i] = state[i+M] ^ TWIST(state[i], state[i + 1]);
				i++;
			}
			j = 397;
			while( (--j) != 0)
			{
				state[i] = state[i - N+M] ^ TWIST(state[i], state[i+1]);
				i++;
			}
			
			// The last word, i = 623, pairs with state[0] because there is no state[624].
			state[i] = state[i - N+M] ^ TWIST(state[i], state[0]);
		}

		ulong GenRand()
		{
			// left starts at 1 and reseeding sets it back to 1, so the first draw after either
			// refills all 624 words and resets next to 0.
			if (--left == 0)
			{
				NextState();
			}

			ulong result = state[next++];

			// Tempering spreads the state bits in the returned value; the stored state is left
			// unchanged.
			result ^= result>>11;
			result ^= result<<7 & 0x9d2c5680;
			result ^= result<<15 & 0xefc60000;
			result ^= result>>18;

			return result;
		}

		int GenRandInt32()
		{
			return (int)(0xffffffff & GenRand());
		}

		int GenRandAbsInt32()
		{
			// Dropping the top bit keeps Rand non-negative, which the base Range needs so the
			// modulo lands in [0, max - min).
			return (int)(0x7fffffff & GenRand());
		}

		public override int Seed
		{
			get { return _seed;}
			set
			{
				_seed = value;
				// A negative seed sign-extends here and InitGenRand cuts it back to 32 bits, so -1
				// becomes 0xffffffff.
				InitGenRand((ulong)_seed);
			}
		}

		public override int Rand
		{
			get
			{
				return GenRandAbsInt32();
			}
		}

		public override float RandFloat
		{
			get
			{
				// convert to float 0. to 1.
				// Dividing a 31-bit value by 2^31 gives [0, 1); the largest value, 2147483647,
				// maps just under 1.
				return GenRandAbsInt32()/2147483648f;
			}
		}

	}

}
