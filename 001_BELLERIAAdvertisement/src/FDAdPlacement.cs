/*
 * Wraps a string identifier so that placements compare by value: Equals, == and != treat two
 * placements as equal when their identifiers match, and the hash comes from the identifier.
 */
namespace BELLERIA.Advertisement
{
	public class FDAdPlacement
	{
		string m_Identifier;
		public string Identifier
		{
			get { return m_Identifier; }
		}

		public FDAdPlacement(string identifier)
		{
			m_Identifier = identifier;
		}

		public override bool Equals (object obj)
		{
			// Requiring the exact same runtime type means a subclass instance never equals a base
			// instance here.
			if (obj == null || GetType() != obj.GetType ()) {
				return false;
			} else {
				var o = (FDAdPlacement)obj;
				return m_Identifier == o.Identifier;
			}
		}

		public override int GetHashCode ()
		{
			return Identifier.GetHashCode ();
		}

		public static bool operator ==(FDAdPlacement x, FDAdPlacement y)
		{
			if (ReferenceEquals (x, y))
				return true;
			// Unlike Equals, this skips the type check and compares only identifiers.
			if (ReferenceEquals (x, null) || ReferenceEquals (y, null))
				return false;
			return x.Identifier == y.Identifier;
		}

		public static bool operator !=(FDAdPlacement x, FDAdPlacement y)
		{
			return !(x == y);
		}
	}
}
