/*
 * Fills one list row from a CampaignNode.CompetitionInfo, showing its draw date and a prize line
 * built from the show venue and date.
 */
using UnityEngine;

public class GUICompetitionInfoListItem : TUIListItem
{
	#region Control properties
	[SerializeField] private UILabel _drawDateLabel;
	[SerializeField] private UILabel _prizeInfoLabel;
	#endregion

	#region Overrides
	protected override void OnDataChanged(object data)
	{
		// Data of any other type, or null, leaves the labels as they were.
		var competitionInfo = data as CampaignNode.CompetitionInfo;
		if (competitionInfo != null)
		{
			_drawDateLabel.text = competitionInfo.DrawDate;
			_prizeInfoLabel.text = string.Format("Concert ticket and after party pass {0} {1}\nSigned copy Images and Words Vinyl",
													competitionInfo.ShowVenue,
													competitionInfo.ShowDate);
		}
	}
	#endregion
}
