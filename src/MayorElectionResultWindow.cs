/*
 * Fills the election result window. It clears both voter rows, adds one voter entry per vote id
 * for each candidate, and shows each candidate's faction crest, name, vote count, portrait and
 * crest. The first candidate fills the AI row and the second the player row. Closing the window
 * reports the end of the election to the mission system.
 */
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionResultWindow : WindowController
{
    public Transform aiRow;
    public Transform playerRow;
    public Text winLooseTitle;
    public Text winLooseText;
    public GameObject voterPrefab;
    public Image[] row1Crests;
    public Image[] row2Crests;
    public Text Name1;
    public Text Name2;
    public Text aiReceivedVotes;
    public Text playerReceivedVotes;
    public RawImage aiImage;
    public RawImage playerImage;
    public FactionCrestAndFamilyIcon aiCrest;
    public FactionCrestAndFamilyIcon playerCrest;

    public void Init(VotingResult result, CandidateElectionData candidate1, CandidateElectionData candidate2, MayorGameData loyalities, TownCouncil council)
    {
        ShowWindow(false);
        // Children are removed from the last index down; since Destroy takes effect at the end of
        // the frame, the rows are empty only from the next frame on.
        for (int i = aiRow.childCount; i > 0; i--)
        {
            Destroy(aiRow.GetChild(i - 1).gameObject);
        }
        for (int i = playerRow.childCount; i > 0; i--)
        {
            Destroy(playerRow.GetChild(i - 1).gameObject);
        }
        foreach (int i in result.votes0)
        {
            VotersItem el = GameObject.Instantiate<GameObject>(voterPrefab, aiRow).GetComponent<VotersItem>();
            // Each entry gets the candidate it voted for first and the rival second, which is why
            // the order flips for the player row.
            el.Init(i, council.GetCouncilMember(i), candidate1, candidate2, loyalities);
        }
        foreach (int i in result.votes1)
        {
            VotersItem el = GameObject.Instantiate<GameObject>(voterPrefab, playerRow).GetComponent<VotersItem>();
            el.Init(i, council.GetCouncilMember(i), candidate2, candidate1, loyalities);
        }

        // Each row has six crests. All are hidden and only the one indexed by the candidate's
        // faction is shown, so that value must be below 6.
        for (int i = 0; i < 6; i++)
        {
            row1Crests[i].enabled = false;
            row2Crests[i].enabled = false;
        }
        row1Crests[(int)candidate1.candidate.faction].enabled = true;
        row2Crests[(int)candidate2.candidate.faction].enabled = true;

        winLooseText.text = council.winLooseHeadline;
        winLooseTitle.text = council.winLooseHeadlineTitle;

        string add = LocalizationManager.instance.GetLocalizedValue("id_ui_mayorgame_resultscreen");
        Name1.text = candidate1.candidate.CompleteName;
        aiReceivedVotes.text = result.votes0.Count + " " + add;
        Name2.text = candidate2.candidate.CompleteName;
        playerReceivedVotes.text = result.votes1.Count + " " + add;

        aiImage.texture = GameController.GetPortraitForIndividual(candidate1.candidate);
        playerImage.texture = GameController.GetPortraitForIndividual(candidate2.candidate);

        aiCrest.InitForPerson(candidate1.candidate);
        playerCrest.InitForPerson(candidate2.candidate);
    }

    protected override void OnInit()
    {
    }

    protected override void OnWindowOpened()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnWindowClosed()
    {
        // Closing the window is what tells the mission system the election has ended.
        MissionManager.instance.OnMissionEvent(new MissionEventEndElection(true));
    }
}
