/*
 * One leaderboard row: Setup stores the replay metadata, finds the SocialButton and the Name, Rank
 * and Distance texts by child name, fills the texts from the metadata and shows the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour{
    [System.NonSerialized]
    public Text nameText;
    [System.NonSerialized]
    public Text rankText;
    [System.NonSerialized]
    public Text distanceText;
    [System.NonSerialized]
    public Button button;

    private ReplayMetaData replay;

    void Start(){
        AssignFields();
        button.onClick.AddListener(() => {

        });
    }

    public void Setup(ReplayMetaData metadata)
    {
        replay = metadata;
        enabled = true;

        // Fields are looked up here as well because Setup may be called before Start has run.
        AssignFields();
        nameText.text = replay.GetName();
        distanceText.text = replay.GetDistance();
        rankText.text = replay.GetRank();

        gameObject.SetActive(true);
    }

    void AssignFields()
    {
        Transform t = transform;
        button = t.Find("SocialButton").GetComponent<Button>();
        nameText = t.Find("Name").GetComponent<Text>();
        rankText = t.Find("Rank").GetComponent<Text>();
        distanceText = t.Find("Distance").GetComponent<Text>();
    }

}
