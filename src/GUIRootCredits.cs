/*
 * Builds a scrolling credits roll: Awake hides the header and body templates and adds an active
 * copy of one of them for each entry. Once the table has repositioned, it scrolls from the bottom
 * up at a fixed speed. The menu loads 3 s after the scroll ends, or at once when a touch is
 * released.
 */
using System.Collections;
using UnityEngine;

public class GUIRootCredits : MonoBehaviour
{
	public UITable Table;

	public UILabel HeaderTemplate;

	public UILabel BodyTemplate;

	public Transform EndTransform;

	private int _labelCounter;

	public void Awake() 
	{
		HeaderTemplate.gameObject.SetActive(false);
		BodyTemplate.gameObject.SetActive(false);
		
		AddLabel("Example Studio\n", true);
		AddLabel("Alex Example\nBlair Sample\nCasey Demo\nDana Placeholder\nEvan Example\nFinley Sample\nRobin Example\nJamie Demo\n", false);
		
		AddLabel("Example Band\n", true);
		AddLabel("Kim Sample\nLee Demo\nMorgan Placeholder\nNoel Example\nOwen Sample\n", false);
		
		AddLabel("Executive Producers\n", true);
		AddLabel("Parker Demo\nQuinn Example\nReese Sample\n", false);
		
		AddLabel("Sound Production\n", true);
		AddLabel("Sam Placeholder for Example Audio Studio (Example City)\n", false);
		
		AddLabel("Video Content\n", true);
		AddLabel("Taylor Demo for Example Film House (Example Town)\n", false);
		
		AddLabel("Interns\n", true);
		AddLabel("Val Example\nWren Sample\n", false);
		
		AddLabel("\nPhoto of Robin Example by Drew Placeholder\n", false);
		
		AddLabel("\n\n", false);
		
		Table.onReposition = () =>
		{
			var tablePositionBottom = Table.transform.localPosition;
			tablePositionBottom.y = -384;

			var tablePositionTop = Table.transform.localPosition;
			tablePositionTop.y += Mathf.Abs(Table.transform.InverseTransformPoint(EndTransform.position).y);
			// The table starts at y -384 and rises by the absolute local y of EndTransform, at 60
			// units per second: a table at 0 with EndTransform at local y -1200 gets a target of
			// 1200, a distance of 1584 and a time of 26.4 s.
			var totalAnimationTime = (tablePositionTop.y - tablePositionBottom.y) / 60;

			Table.transform.localPosition = tablePositionBottom;
			var tween = TweenPosition.Begin(Table.gameObject, totalAnimationTime, tablePositionTop);
			EventDelegate.Add(tween.onFinished, () => { StartCoroutine(OnAnimationFinished()); });
		};
		Table.Reposition();
	}

	public void Update()
	{
		// Any touch that ends skips the rest of the credits.
		if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended)
		{
			Finished();
		}
	}

	public IEnumerator OnAnimationFinished()
	{
		yield return new WaitForSeconds(3f);
		Finished();
	}

	public void Finished()
	{
		Game.LoadMenu();
	}

	private void AddLabel(string locText, bool isHeader)
	{
		var label = NGUITools.AddChild(Table.gameObject,
			isHeader ? HeaderTemplate.gameObject : BodyTemplate.gameObject).GetComponent<UILabel>();

		// Zero-padded names such as "009" and "010" keep string order the same as the order in
		// which labels were added.
		label.name = string.Format("{0:000}", _labelCounter++);
		label.text = locText;
		label.gameObject.SetActive(true);
	}
}
