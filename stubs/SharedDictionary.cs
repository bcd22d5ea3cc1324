// Stand-in for MeldaRel.Networking.SharedDictionary, the maker's networking library, which no
// registry serves. IItem.StartItem only passes it on, and no code here calls a member of it.
namespace MeldaRel.Networking
{
	public class SharedDictionary
	{
	}
}
