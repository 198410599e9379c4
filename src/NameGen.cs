/*
 * Makes default match names from two short word lists. Successive names walk every word pair once
 * before any comes back, starting from a random pair.
 */
namespace Battlemass
{
	public class NameGen {
		private static NameGen instance;
		public static NameGen Instance {
			get {
				if(instance == null) {
					instance = new NameGen();
				}
				return instance;
			}
		}

		private static readonly string[] First = new string[] { "Amber", "Brave", "Cobalt", "Dusty", "Iron", "Silent", "Swift", "Wild" };
		private static readonly string[] Second = new string[] { "Anvil", "Badger", "Comet", "Falcon", "Hammer", "Mesa", "Ridge", "Storm" };
		// Coprime with the 64 pairs, so stepping by it visits every pair before repeating.
		private const int Stride = 27;

		private int next;

		private NameGen() {
			next = UnityEngine.Random.Range(0, First.Length * Second.Length);
		}

		public string NextName {
			get {
				int pair = next;
				next = (next + Stride) % (First.Length * Second.Length);
				return First[pair / Second.Length] + " " + Second[pair % Second.Length];
			}
		}
	}
}
