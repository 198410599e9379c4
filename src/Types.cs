/*
 * Small shared types: the kind of session being played, the phases of a turn, and the callback
 * used by messages, inputs and weapon hits.
 */
namespace Battlemass
{
	public enum SessionType {
		None,
		Tutorial,
		SinglePlayer,
		Hotseat,
		LAN,
		Internet
	}

	public enum Phase {
		Combat,
		Harvest,
		Build
	}

	public delegate void GeneralCallback(params object[] args);
}
