/*
 * Queues text labels at world positions and draws them in each OnDrawGizmos pass, until each
 * label's countdown falls below zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextGizmoMo : Singleton<TextGizmoMo>
{
	public struct PosText
	{
		public Vector3 pos;
		public string text;
		public float time;

		public PosText(Vector3 pos, string text, float time)
		{
			this.pos = pos;
			this.text = text;
			this.time = time;
		}
	}

	List<PosText> posTextList = new List<PosText>(5);

	public void draw(Vector3 pos, string text, float time = 0)
	{
		posTextList.Add(new PosText(pos, text, time));
	}

	public void OnDrawGizmos()
	{
		int i = posTextList.Count;
		// Walks backward so that RemoveAt does not shift entries that have not been visited yet.
		while(i-- > 0)
		{
			PosText entry = posTextList[i];

			TextGizmo.Draw(entry.pos, entry.text);

			entry.time -= Time.deltaTime;
			// PosText is a struct, so the decremented copy must be written back to the list.
			posTextList[i] = entry;
			if(entry.time < 0)
			{
				posTextList.RemoveAt(i);
			}
		}
	}
}
