using UnityEngine;

[ExecuteInEditMode]
public class Localizer : MonoBehaviour {
	
	private UILabel label;
	
    public string key = string.Empty;
	
	void Awake()
	{		
		label = GetComponent<UILabel>();
				
		StringManager.OnLoadStrings += OnLanguageChanged;
	}

	void OnDestroy()
	{
		StringManager.OnLoadStrings -= OnLanguageChanged;
	}

	void OnEnable()
	{
#if UNITY_EDITOR
		// if these are the same, the scene probably hasn't fully loaded yet
		if(StringManager.currentLanguage == StringManager.AvailableLanguage.CANCEL) return;
#endif
		
		OnLanguageChanged();	
	}
	
	private void OnLanguageChanged()
	{
		if(key != null && key.Length > 0)
		{
			string value = StringManager.GetString(key, false);
			if(value != null)
			{				
				label.text = value;				
			}
			else
			{
				label.text = "UNFOUND STRING";
			}
		}
	}
}
