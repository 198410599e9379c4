// Stand-in for the TNet networking library: TNet.Player, a player connected to the game server.
namespace TNet
{
	public class Player
	{
		/// <summary>Unique id given by the game server.</summary>
		public int id;

		/// <summary>Player name.</summary>
		public string name = "Guest";

		public Player() { }

		public Player(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public override string ToString()
		{
			return name + " (" + id + ")";
		}
	}
}
