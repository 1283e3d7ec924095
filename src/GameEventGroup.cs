/*
 * Holds an ordered list of child game events, runs them one after another and can repeat the whole
 * list. Execute starts each child as a coroutine on the source and waits for it to finish. After
 * each pass it asks CheckShouldRepeat whether to run again, based on repeatCondition and
 * repeatVal. The other members serve the editor: OnGUI lists the children with select, delete and
 * reorder buttons and keeps selectedChildIndex in step with the list. CreateEvent and AddChild
 * append new children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class GameEventGroup : GameEventBase
{
	public List<GameEventBase> events = new List<GameEventBase>();

	/// <summary>
	/// XmlSerializer leaves these attributes out of the output when they equal their DefaultValue.
	/// </summary>
	[XmlAttribute("repeat_condition")]
	[DefaultValue(RepeatConditions.UntilDestroy)]
	public RepeatConditions repeatCondition;

	[XmlAttribute("repeat")]
	[DefaultValue(false)]
	public bool bRepeat;

	[DefaultValue((float)0)]
	[XmlAttribute("repeat_value")]
	public float repeatVal;

	/// <summary>
	/// Editor-only selection that is not saved; -1 means no child is selected.
	/// </summary>
	[NonSerialized]
	[XmlIgnore]
	private int selectedChildIndex = -1;

	[NonSerialized]
	[XmlIgnore]
	private Vector2 eventGroupsSliderPos = Vector2.zero;

	public GameEventGroup()
	{
	}

	public GameEventGroup(string ID)
	{
		this.eventID = ID;
	}

	public override List<GameEventBase> GetChildrenEvents()
	{
		return this.events;
	}

	public override System.Collections.IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		GameObject sourceObject = source.gameObject;
		bool repeat = true;
		int repeatCount = 0;
		float startTime = Time.time;
		while (repeat)
		{
			for (int i = 0; i < events.Count; i++)
			{
				GameEventBase ge = events[i];
				// Checked before every child, because an earlier child may have destroyed the
				// source.
				if (sourceObject == null)
				{
					yield break;
				}
				if (source == null)
				{
					Debug.LogError("source scriptable in GameEventGroup was null, exiting...");
					yield break;
				}
				if (ge != null)
				{
					// The next child starts only after this one finishes. A child whose
					// requirements fail still costs one frame, while a null child is skipped
					// without waiting.
					if (ge.MeetsRequirements())
					{
						yield return source.StartCoroutine(ge.Execute(source, contextID));
					}
					else
					{
						yield return null;
					}
				}
			}
			// The count is checked before incrementing, so the first check sees 0. A source
			// destroyed by the last child ends the group instead of being read for the check.
			repeat = sourceObject != null && this.CheckShouldRepeat(sourceObject, contextID, repeatCount, startTime);
			repeatCount++;
			// A pass with no child to run yielded nothing, so one frame is waited before the next;
			// else an empty repeating group would spin forever within one frame.
			if (repeat && events.TrueForAll(e => e == null))
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Returns false when bRepeat is off or the condition matches no case, so such a group runs a
	/// single pass.
	/// </summary>
	protected bool CheckShouldRepeat(GameObject sourceObj, int contextID, int repeatCountCurrent, float startTime)
	{
		Player player = GameState.Instance().mPlayer;
		if (this.bRepeat)
		{
			switch (this.repeatCondition)
			{
				// repeatVal is the total number of passes. With 3, counts 0 and 1 pass the test
				// and 2 fails it, giving three passes.
				case RepeatConditions.Count:
				{
					return ((float)repeatCountCurrent < this.repeatVal - 1f);
				}
				// Measures seconds since Execute began; a pass that starts before the limit still
				// runs to its end.
				case RepeatConditions.FixedTime:
				{
					return ((Time.time - startTime) < this.repeatVal);
				}
				// Repeats while the source is more than repeatVal ahead of the player's predicted
				// x. E.g. source at 100, player at 80 and value 10 give 20 > 10, so it repeats.
				case RepeatConditions.PlayerDistance_X_LessThan:
				{
					return ((sourceObj.transform.position.x - this.PredictPlayerPostion(player)) > this.repeatVal);
				}
				// Estimates the seconds until the player reaches the source: 20 units at speed 5
				// is 4 seconds, which repeats for a value of 3. Below 0.01 speed, including
				// negative speed, it always repeats and no division is done.
				case RepeatConditions.PlayerTimeToPass_LessThan:
				{
					float playerPos = this.PredictPlayerPostion(player);
					float distFromNode = sourceObj.transform.position.x - playerPos;
					float measuredVelocity = player.MeasuredVelocity().x;
					return (measuredVelocity < 0.01f ? true : distFromNode / measuredVelocity > this.repeatVal);
				}
				case RepeatConditions.UntilDestroy:
				{
					return true;
				}
			}
		}
		return false;
	}

	public override int NumChildren()
	{
		return this.events.Count;
	}

	/// <summary>
	/// Returns the first direct child whose eventID matches, or null; grandchildren are not
	/// searched.
	/// </summary>
	public override GameEventBase FindDirectChild(string childID)
	{
		foreach (GameEventBase it in events)
		{
			if (it.eventID == childID)
			{
				return it;
			}
		}
		return null;
	}

	/// <summary>
	/// type must derive from GameEventBase and have a public parameterless constructor; the new
	/// event is appended to the end of the list.
	/// </summary>
	public GameEventBase CreateEvent(Type type)
	{
		GameEventBase newevent = (GameEventBase)Activator.CreateInstance(type);
		this.events.Add(newevent);
		return newevent;
	}

	public override string GetInlineTitle()
	{
		// An empty eventID falls back to the type name; both forms end with the child count, e.g.
		// "Intro(4)".
		if (this.eventID.Length <= 0)
		{
			return string.Concat(base.GetType().ToString(), "(", this.events.Count, ")");
		}
		return string.Concat(this.eventID, "(", this.events.Count, ")");
	}

	public override string GetHeaderTitle()
	{
		if (this.eventID.Length <= 0)
		{
			return string.Concat(base.GetType().ToString(), "(", this.events.Count, ")");
		}
		return string.Concat(this.eventID, "(", this.events.Count, ")\n", base.GetType().ToString());
	}

	public override Color GetHeaderColorTint()
	{
		return new Color(0.95f, 1f, 0.95f);
	}

	public override void OnGUI()
	{
		base.OnGUI();
		bool isRoot = GameState.Instance().editor.worldDef.gameEvents.rootGroup == this;
		if (isRoot)
		{
			GUILayout.Label("Root Game Events:", new GUILayoutOption[0]);
		}
		else
		{
			GUILayout.Label("Children:", new GUILayoutOption[0]);
		}
		this.eventGroupsSliderPos = GUILayout.BeginScrollView(this.eventGroupsSliderPos, new GUILayoutOption[0]);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		// The selected row's title button is drawn disabled, and the earlier enabled state is
		// restored right after it.
		bool previousGUIState = GUI.enabled;
		// Captured before any edit and used only as the bound for the down button.
		int numChildren = this.events.Count;
		for (int i = 0; i < this.events.Count; i++)
		{
			GameEventBase ge = this.events[i];
			if (this.selectedChildIndex == i)
			{
				GUI.enabled = false;
			}
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			string geTitle = ge.GetInlineTitle();
			GUI.color = ge.GetHeaderColorTint();
			if (GUILayout.Button(geTitle, "ListButton", new GUILayoutOption[]
			{
				GUILayout.ExpandWidth(true)
			}))
			{
				this.selectedChildIndex = i;
			}
			GUI.color = Color.white;
			GUI.enabled = previousGUIState;
			if (this.selectedChildIndex == i)
			{
				if (GUILayout.Button("[X]", "ListButtonMod", new GUILayoutOption[]
				{
					GUILayout.Width(30f)
				}))
				{
					// Keeps the selection in range after a delete. Removing the last of three
					// leaves index 1. Removing the only child gives -1, because Clamp(0, 0, -1)
					// returns the maximum.
					this.events.RemoveAt(i);
					this.selectedChildIndex = Mathf.Clamp(this.selectedChildIndex, 0, this.events.Count - 1);
					// Drawing stops after any change, because the remaining indices no longer
					// match the list.
					break;
				}
				if (i > 0 && GUILayout.Button("^", "ListButtonMod", new GUILayoutOption[]
				{
					GUILayout.Width(30f)
				}))
				{
					// Moves the child up one place and keeps it selected.
					this.events.Remove(ge);
					this.events.Insert(i - 1, ge);
					this.selectedChildIndex--;
					break;
				}
				if (i < numChildren - 1 && GUILayout.Button("v", "ListButtonMod", new GUILayoutOption[]
				{
					GUILayout.Width(30f)
				}))
				{
					this.events.Remove(ge);
					this.events.Insert(i + 1, ge);
					this.selectedChildIndex++;
					break;
				}
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		if (GUILayout.Button("Add", new GUILayoutOption[0]))
		{
			GameEventEditor.ShowEventTypePicker(this);
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		GameEventEditor.DoGUIBool("Repeat:", ref this.bRepeat);
		if (this.bRepeat)
		{
			int rcond = (int)this.repeatCondition;
			GameEventEditor.DoGUIEnum("Repeat Type:", ref rcond, typeof(RepeatConditions), true);
			this.repeatCondition = (RepeatConditions)rcond;
			// UntilDestroy takes no value, so the field is hidden for it.
			if (this.repeatCondition != RepeatConditions.UntilDestroy)
			{
				GameEventEditor.DoGUIFloat("Value:", ref this.repeatVal, this);
			}
		}
		GUILayout.FlexibleSpace();
	}

	public override void AddChild(Type type)
	{
		GameEventBase newevent = (GameEventBase)Activator.CreateInstance(type);
		this.events.Add(newevent);
	}

	/// <summary>
	/// Returns null when nothing is selected or the index lies outside the list.
	/// </summary>
	public override GameEventBase GetSelectedChild()
	{
		GameEventBase ge = null;
		if (this.selectedChildIndex >= 0 && this.selectedChildIndex < this.events.Count)
		{
			ge = this.events[this.selectedChildIndex];
		}
		return ge;
	}

	/// <summary>
	/// The argument is not used: any selection is cleared, and the result tells whether there was
	/// one.
	/// </summary>
	public override bool SetSelectedChild(int child)
	{
		if (this.selectedChildIndex >= 0)
		{
			this.selectedChildIndex = -1;
			return true;
		}
		return false;
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append("GameEventGroup: " + this.eventID + "\n    Events: ");
		for (int i = 0; i < this.events.Count; i++)
		{
			// Each child is prefixed with a comma, so children A and B read "Events: ,A,B".
			builder.Append("," + this.events[i].ToString());
		}
		builder.Append("\n");
		return builder.ToString();
	}
}
