public partial class autoAct {
	/// <summary>
	/// Name of the level loaded once sceneTime has passed.
	/// </summary>
	public string nextAct;
	public float sceneTime;
}
