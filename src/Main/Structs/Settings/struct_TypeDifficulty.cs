/// <summary>
/// Read-only pairing of an object name with an integer difficulty.
/// </summary>
struct TypeDifficulty {
	public readonly string object_name;
	public readonly int difficulty;

	public TypeDifficulty(string _object_name, int _difficulty) {
		object_name = _object_name;
		difficulty = _difficulty;
	}
}
