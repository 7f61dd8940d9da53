/*
 * Fills one row of a ranking list from a UserRankingModel. Start writes the name, with an optional
 * title before it. It then writes the rank, with a medal sprite for the top three, and the points,
 * and calls setDeck to show four characters with their type frames. Character images load through
 * AssetDownload callbacks, so each one stays blank until its atlas is delivered. After that,
 * Update hides or shows the four character images every frame, depending on where the row sits
 * inside the scroll view.
 */
using System;
using UnityEngine;
using Garveto;

public class RankingListItem : MonoBehaviour
{
    [SerializeField]
    private GameObject scrollView = null;

    [SerializeField]
    private UISprite topSprite = null;

    [SerializeField]
    private UISprite characterSprite1 = null;

    [SerializeField]
    private UISprite characterTypeSprite1 = null;

    [SerializeField]
    private UISprite characterSprite2 = null;

    [SerializeField]
    private UISprite characterTypeSprite2 = null;

    [SerializeField]
    private UISprite characterSprite3 = null;

    [SerializeField]
    private UISprite characterTypeSprite3 = null;

    [SerializeField]
    private UISprite characterSprite4 = null;

    [SerializeField]
    private UISprite characterTypeSprite4 = null;

    [SerializeField]
    private UILabel rankLabel = null;

    [SerializeField]
    private UILabel nameLabel = null;

    [SerializeField]
    private UILabel pointLabel = null;

    /// <summary>
    /// Must be assigned before Start runs. Start and setDeck read it once, and nothing refreshes
    /// the labels afterwards.
    /// </summary>
    public UserRankingListModel.UserRankingModel userRankingModel;

    // Use this for initialization
    private void Start()
    {
        if (string.IsNullOrEmpty(this.userRankingModel.name))
        {
            this.nameLabel.text = "No Name";
        }
        else
        {
            this.nameLabel.text = this.userRankingModel.name;

            // Names longer than 20 characters are cut to 18 characters plus an ellipsis. A
            // 25-character name shows as 21 characters, while names of 19 or 20 characters are
            // shown whole.
            if (20 < this.userRankingModel.name.Length)
            {
                this.nameLabel.text = this.userRankingModel.name.Substring(0, 18) + "...";
            }
        }

        // A title id of 0 means no title. The title is added after the cut above, so it does not
        // count toward the 20-character limit. Its newlines are removed and two spaces separate it
        // from the name.
        if (this.userRankingModel.titleId != 0)
        {
            MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(this.userRankingModel.titleId);
            this.nameLabel.text = masterTitleModel.name.Replace("\n", string.Empty) + "  " + this.nameLabel.text;
        }

        int rank = this.userRankingModel.ranking;

        // Hidden first, so any rank other than 1, 2 or 3 ends with no medal. Only those three
        // branches turn it back on.
        this.topSprite.gameObject.SetActive(false);

        if (rank == 1)
        {
            this.topSprite.spriteName = "Gold";
            this.topSprite.gameObject.SetActive(true);
            this.rankLabel.text = rank + "st";
        }
        else if (rank == 2)
        {
            this.topSprite.spriteName = "Silver";
            this.topSprite.gameObject.SetActive(true);
            this.rankLabel.text = rank + "nd";
        }
        else if (rank == 3)
        {
            this.topSprite.spriteName = "Bronze";
            this.topSprite.gameObject.SetActive(true);
            this.rankLabel.text = rank + "rd";
        }
        else
        {
            // Every other rank, including 0 or negative values, takes the th suffix. For example,
            // 4 shows as 4th.
            this.rankLabel.text = rank + "th";
        }

        this.pointLabel.text = this.userRankingModel.point + "pt";

        this.setDeck();
    }

    // Update is called once per frame
    private void Update()
    {
        // The summed y must lie between -350 and 250. With the scroll view at y 100 and the row at
        // y -500 the sum is -400, so the images are hidden. Only the four character images are
        // toggled; type frames, labels and the medal stay as set.
        if (this.scrollView.transform.localPosition.y + gameObject.transform.localPosition.y < -350 || 250 < this.scrollView.transform.localPosition.y + gameObject.transform.localPosition.y)
        {
            this.characterSprite1.gameObject.SetActive(false);
            this.characterSprite2.gameObject.SetActive(false);
            this.characterSprite3.gameObject.SetActive(false);
            this.characterSprite4.gameObject.SetActive(false);
        }
        else
        {
            this.characterSprite1.gameObject.SetActive(true);
            this.characterSprite2.gameObject.SetActive(true);
            this.characterSprite3.gameObject.SetActive(true);
            this.characterSprite4.gameObject.SetActive(true);
        }
    }

    private void setDeck()
    {
        // All four master lookups run before any image request, and each type frame below reads
        // .type from its result.
        MasterCharacterListModel.MasterCharacterModel characterModel1 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.userRankingModel.characterId1);
        MasterCharacterListModel.MasterCharacterModel characterModel2 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.userRankingModel.characterId2);
        MasterCharacterListModel.MasterCharacterModel characterModel3 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.userRankingModel.characterId3);
        MasterCharacterListModel.MasterCharacterModel characterModel4 = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.userRankingModel.characterId4);

        // The sprite name is cleared before the request so no stale image shows. The callback then
        // sets the atlas and the sprite name <id>_small, reading userRankingModel at the moment it
        // runs.
        this.characterSprite1.spriteName = string.Empty;
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(this.userRankingModel.characterId1, delegate (UIAtlas atlas)
        {
            this.characterSprite1.atlas = atlas;
            this.characterSprite1.spriteName = this.userRankingModel.characterId1 + "_small";
        });

        // The type frame is set at once from master data, independent of the download, as
        // CharacterTypeFrame_ followed by the type value.
        this.characterTypeSprite1.spriteName = "CharacterTypeFrame_" + characterModel1.type;

        this.characterSprite2.spriteName = string.Empty;
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(this.userRankingModel.characterId2, delegate (UIAtlas atlas)
        {
            this.characterSprite2.atlas = atlas;
            this.characterSprite2.spriteName = this.userRankingModel.characterId2 + "_small";
        });

        this.characterTypeSprite2.spriteName = "CharacterTypeFrame_" + characterModel2.type;

        this.characterSprite3.spriteName = string.Empty;
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(this.userRankingModel.characterId3, delegate (UIAtlas atlas)
        {
            this.characterSprite3.atlas = atlas;
            this.characterSprite3.spriteName = this.userRankingModel.characterId3 + "_small";
        });

        this.characterTypeSprite3.spriteName = "CharacterTypeFrame_" + characterModel3.type;

        this.characterSprite4.spriteName = string.Empty;
        SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(this.userRankingModel.characterId4, delegate (UIAtlas atlas)
        {
            this.characterSprite4.atlas = atlas;
            this.characterSprite4.spriteName = this.userRankingModel.characterId4 + "_small";
        });

        this.characterTypeSprite4.spriteName = "CharacterTypeFrame_" + characterModel4.type;
    }
}
