using UnityEngine;

public class JobManager : MonoBehaviour
{

	private static JobManager _instance = null;

	public static JobManager instance
	{
		get
		{
			// Unity's bool test also treats a destroyed JobManager as missing, so a new one is
			// found or created.
			if(!_instance)
			{
				// check if an JobManager is already available in the scene graph
				_instance = FindObjectOfType(typeof(JobManager)) as JobManager;

				// nope, create a new one
				if(!_instance)
				{
					var obj = new GameObject("JobManager");
					_instance = obj.AddComponent<JobManager>();
				}
			}

			return _instance;
		}
	}
	
	void OnApplicationQuit()
	{
		// release reference on exit
		_instance = null;
	}
}
