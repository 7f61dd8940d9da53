/*
 * Shows one master item entry by activating only the child object that matches the item's type
 * code (1 to 6) and filling it in. Start reads masterItemModel once and, for each type, toggles
 * that type's group with SetActive and then populates it. Characters and tickets load their images
 * asynchronously through AssetDownload callbacks. Titles and character frames read the master list
 * singletons. Types 2 to 4 only set the amount label. A type outside 1 to 6 leaves every group
 * hidden and the label empty.
 */
using Garveto;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Garveto
{
    public class Item : MonoBehaviour 
    {
        [SerializeField]
        public GameObject character;
        [SerializeField]
        public UISprite characterImage;
        [SerializeField]
        public UISprite characterType;
        [SerializeField]
        public GameObject crystal;
        [SerializeField]
        public GameObject point;
        [SerializeField]
        public GameObject marker;
        [SerializeField]
        public UITexture ticketSprite;
        [SerializeField]
        public GameObject title;
        [SerializeField]
        public UILabel titleLabel;
        [SerializeField]
        public UILabel amountLabel;

        /// <summary>
        /// Must be assigned before Start runs, since Start reads it once and later changes are not
        /// shown.
        /// </summary>
        public MasterItemListModel.MasterItemModel masterItemModel;

        private void Start()
        {
            // Cleared first so that types with no amount (1, 5, 6 or unknown) show an empty label;
            // only types 2 to 4 overwrite it.
            this.amountLabel.text = string.Empty;

            this.character.SetActive(this.masterItemModel.type == 1);
            if (this.masterItemModel.type == 1)
            {
                int characterId = this.masterItemModel.value;
                // Blanked while the atlas downloads so no earlier sprite shows; the callback sets
                // the atlas before the name, e.g. character id 12 gives "12_small".
                this.characterImage.spriteName = string.Empty;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetCharacterSmall(characterId, atlas =>
                {
                    this.characterImage.atlas = atlas;
                    this.characterImage.spriteName = characterId + "_small";
                });

                // The item's value doubles as the character id; a character of type 3 gets the
                // sprite "CharacterTypeFrame_3".
                MasterCharacterListModel.MasterCharacterModel masterCharacterModel = SingletonMonoBehaviour<MasterCharacterListModel>.Instance.Get(this.masterItemModel.value);
                this.characterType.spriteName = "CharacterTypeFrame_" + masterCharacterModel.type;
            }

            this.crystal.SetActive(this.masterItemModel.type == 2);
            if (this.masterItemModel.type == 2)
            {
                this.amountLabel.text = "× " + this.masterItemModel.amount;
            }

            this.point.SetActive(this.masterItemModel.type == 3);
            if (this.masterItemModel.type == 3)
            {
                this.amountLabel.text = "× " + this.masterItemModel.amount;
            }

            this.marker.SetActive(this.masterItemModel.type == 4);
            if (this.masterItemModel.type == 4)
            {
                this.amountLabel.text = "× " + this.masterItemModel.amount;
            }

            this.ticketSprite.gameObject.SetActive(this.masterItemModel.type == 5);
            if (this.masterItemModel.type == 5)
            {
                // Cleared until the download callback assigns the ticket texture for this value.
                this.ticketSprite.mainTexture = null;
                SingletonMonoBehaviour<AssetDownload>.Instance.SetSearchTicket(this.masterItemModel.value, texture =>
                {
                    this.ticketSprite.mainTexture = texture;
                });
            }

            this.title.SetActive(this.masterItemModel.type == 6);
            if (this.masterItemModel.type == 6)
            {
                // Here the item's value is read as a title id.
                MasterTitleListModel.MasterTitleModel masterTitleModel = SingletonMonoBehaviour<MasterTitleListModel>.Instance.Get(this.masterItemModel.value);
                this.titleLabel.text = masterTitleModel.name;
            }
        }

        private void Update()
        {
        }
    }
}
