/// <summary>
/// Contract for objects that say whether they save, give a key, and round-trip through a string.
/// </summary>
public interface ISaveable{

		bool IsSaveable();
		
		string GetKey();
	
		void FromSaveString(string saveString);
		
		string ToSaveString();
	
}
