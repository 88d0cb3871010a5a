/*
 * Fills one row of a drop-down list for a convoy, a family member, a town, a Hanse town or a Hanse
 * family, and then routes the row's buttons by the stored mode. Each Set method stores its target
 * and mode, writes the three text fields, the portrait and the icon slots, and turns on only the
 * tooltips of the icons it shows. Select, FocusOnObject, ShowIndividualInfos, Refresh and Action1
 * all branch on that mode, so a row must be set up before they are called. Convoy rows subscribe
 * Refresh to the convoy's updatedStartTarget, so the row rebuilds itself whenever that event
 * fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


    public class DropDownListItem : ListItem
    {
        public Text text1;
        public Text text2;
        public RawImage portrait;
        public Text text3;
        public Image text3Icon;
        public Image[] icons;
        /// <summary>
        /// Paired with icons by index: every reset loop reads tooltipTrigger[i] for each index of
        /// icons, so this array needs at least icons.Length entries. Convoy rows also use index 5
        /// for the supplies line in text3.
        /// </summary>
        public TooltipTrigger[] tooltipTrigger;
        public DropDownList list;
        public StyledButton zoomButton;
        public FactionCrestAndFamilyIcon factionAndFamilyIcon;

        public Slider familySubStanding;
        public StyledButton helpButton;

        /// <summary>
        /// Only the target that matches mode is meaningful; each Set method overwrites its own
        /// target but does not clear the others.
        /// </summary>
        private Convoy convoy;
        private Individual individual;
        private Town town;
        private Family family_;
        /// <summary>
        /// Chooses the branch taken by every action method. SetHanseFamily sets None, which matches
        /// no branch, so family rows ignore selection, focus, refresh and the captain action.
        /// </summary>
        private DropDownListMode mode;

        #region Hanse Window

        /// <summary>
        /// Assigning the family also re-initializes the crest and family icon for the Hanse
        /// faction, so that widget always matches the stored family.
        /// </summary>
        private Family family
        {
            get
            {
                return family_;
            }
            set
            {
                family_ = value;
                factionAndFamilyIcon.InitFor(factions.hanse, family_, true, factions.hanse, false, true, false);
            }
        }

        #endregion

        /// <summary>
        /// Convoys, towns and Hanse towns are selected by passing a newly built left-button pointer
        /// event to the object's own click component, which simulates a left click on it. Family
        /// members open the individual view instead.
        /// </summary>
        public void Select()
        {
            if (mode == DropDownListMode.Convoys)
            {
                PointerEventData ped = new PointerEventData(GameObject.Find("EventSystem").GetComponent<EventSystem>());
                ped.button = PointerEventData.InputButton.Left;

                // closeDropDown is forced to false only while the convoy's OnClick runs and is
                // then restored to its previous value, so the convoy menu sees false for the whole
                // of this one click.
                bool temp = GameController.instance.ui.convoyMenu.closeDropDown;
                GameController.instance.ui.convoyMenu.closeDropDown = false;
                convoy.GetComponent<ZoomSelectable>().OnClick(ped);
                GameController.instance.ui.convoyMenu.closeDropDown = temp;
            }
            else if (mode == DropDownListMode.FamilyMembers)
            {
                GameController.instance.ui.individualView.Init(individual, false, false, true);
            }
            else if (mode == DropDownListMode.Towns
                || (mode == DropDownListMode.Hanse && town != null))
            {
                // In Hanse mode this branch runs only when a town is stored; in Towns mode it
                // relies on SetTown having stored one.
                PointerEventData ped = new PointerEventData(GameObject.Find("EventSystem").GetComponent<EventSystem>());
                ped.button = PointerEventData.InputButton.Left;
                town.GetComponent<Selectable>().OnClick(ped);
            }
        }

        /// <summary>
        /// Opens the individual view for the person behind the row, either the convoy's flagship
        /// captain or the Hanse town's mayor; other modes do nothing.
        /// </summary>
        public void ShowIndividualInfos()
        {
            if (mode == DropDownListMode.Convoys)
            {
                GameController.instance.ui.individualView.Init(convoy.FlagShip.Captain, false, false, true);
            }
            else if (mode == DropDownListMode.Hanse)
            {
                GameController.instance.ui.individualView.Init(town.mayor, false, false, true);
            }
        }

        public void FocusOnObject()
        {
            // The click sound plays in every mode, including modes that take no further action.
            SoundManager.instance.PlaySound("UI_click_button", false);
            if (mode == DropDownListMode.Convoys)
            {
                CameraController.instance.FollowObject(convoy.transform);
                list.HideDropDown();
            }
            else if (mode == DropDownListMode.FamilyMembers)
            {
                // Outside the family tree the map camera follows the person's current location and
                // the list closes. Inside it, the active camera's familycamera component focuses
                // on the person and the list stays open.
                if (StatusBar.instance.dropDownList.notInFamilyTree)
                {
                    CameraController.instance.FollowObject(individual.currentLocation.LocationTransform.transform);
                    list.HideDropDown();
                }
                else
                {
                    CameraManager.CurrentCamera.GetComponent<familycamera>().FocusOnIndividual(individual);
                }
            }
            else if (mode == DropDownListMode.Towns || mode == DropDownListMode.Hanse)
            {
                CameraController.instance.FollowObject(town.transform);
                list.HideDropDown();
            }
        }

        /// <summary>
        /// Rebuilds the row from the stored target by calling the matching Set method again; this
        /// is the handler that convoy rows subscribe to updatedStartTarget.
        /// </summary>
        public void Refresh()
        {
            if (mode == DropDownListMode.Convoys)
            {
                SetConvoy(convoy);
            }
            else if (mode == DropDownListMode.FamilyMembers)
            {
                SetIndividual(individual);
            }
            else if (mode == DropDownListMode.Towns)
            {
                SetTown(town);
            }
            else if (mode == DropDownListMode.Hanse)
            {
                SetHanseTown(town);
            }
        }

        /// <summary>
        /// In convoy mode, makes the individual currently selected in the UI the captain of the
        /// convoy's flagship; other modes have no effect.
        /// </summary>
        public void Action1()
        {
            if (mode == DropDownListMode.Convoys)
            {
                convoy.FlagShip.Captain = GameController.instance.ui.currentSelectedIndividual;
            }
            else if (mode == DropDownListMode.FamilyMembers)
            {

            }
            else if (mode == DropDownListMode.Towns)
            {

            }
        }


        public void SetConvoy(Convoy _convoy)
        {
            // The zoom button is shown only when the list is not in the family tree view.
            zoomButton.gameObject.SetActive(StatusBar.instance.dropDownList.notInFamilyTree);
            // Detaching from the previous convoy keeps its event from refreshing this row after
            // the row is retargeted. Refresh calls back into this method, and this remove-then-add
            // pair keeps the subscription count at one.
            if (convoy != null)
            {
                convoy.updatedStartTarget -= Refresh;
            }
            convoy = _convoy;
            mode = DropDownListMode.Convoys;
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].enabled = false;
                tooltipTrigger[i].enabled = false;
            }
            text1.text = _convoy.name;
            text2.text = string.Empty;
            portrait.enabled = true;
            // The portrait stays enabled without a flagship or captain; in that case it keeps
            // whatever texture it already had.
            if (_convoy.FlagShip != null)
            {
                if (_convoy.FlagShip.Captain != null)
                {
                    portrait.texture = GameController.GetPortraitForIndividual(_convoy.FlagShip.Captain);
                }
            }
            // The ship count is shown against a fixed five, so three ships give "3/5".
            text2.text = _convoy.shipList.Count + "/5";
            text3Icon.enabled = true;
            text3Icon.sprite = SpriteManager.instance.provisions;;
            tooltipTrigger[5].enabled = true;
            tooltipTrigger[5].SetNewKey("id_ui_supplies");
            // Supplies are rounded to one decimal before the capacity is appended, so 12.34 with a
            // supply space of 40 shows "12.3/40".
            text3.text = System.Math.Round(_convoy.SuppliesTotal, 1) + "/" + _convoy.TotalSupplySpace;

            // Slot 2 marks a convoy that follows a trading route; no other icon slot is filled in
            // convoy mode.
            if (_convoy.followTradingRoute)
            {
                icons[2].enabled = true;
                icons[2].sprite = SpriteManager.instance.onRoute;;
                tooltipTrigger[2].enabled = true;
                tooltipTrigger[2].SetNewKey("id_tooltip_shipisontradingroute");
            }
            _convoy.updatedStartTarget += Refresh;
        }

        public void SetIndividual(Individual _individual)
        {
            mode = DropDownListMode.FamilyMembers;
            individual = _individual;
            text1.text = individual.name;
            // Ages above 11 are shown in whole years by integer division by 12, so 30 gives ", 2".
            // Ages 0 to 11 are shown as the raw number plus the localized month abbreviation, so 7
            // gives ", 7 " and then that text.
            if (individual.age > 11)
                text1.text += ", " + (individual.age / 12).ToString();
            else
            {
                text1.text += ", " + individual.age.ToString() + " ";
                text1.text += LocalizationManager.instance.GetLocalizedValue("id_month_abb");
            }
            text2.text = individual.currentLocation.LocationName;
            portrait.enabled = false;
            text3.text = string.Empty;
            text3Icon.enabled = false;

            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].enabled = false;
                tooltipTrigger[i].enabled = false;
            }

            // Slot layout for people: 0 job, 1 death or illness, 2 pregnancy, 3 marriage, 4 heir
            // status. The job sprite is looked up by the enum's integer value, so jobSprites must
            // be ordered like Jobmode.
            if (_individual.jobMode != Jobmode.none)
            {
                icons[0].enabled = true;
                icons[0].sprite = SpriteManager.instance.jobSprites[(int)_individual.jobMode];
                icons[0].color = UIStyleConfig.instance.defaultTextColor;
                // Only these four jobs get a tooltip; any other job except none shows its icon
                // with no tooltip.
                switch (_individual.jobMode)
                {
                    case Jobmode.captain:
                        tooltipTrigger[0].enabled = true;
                        tooltipTrigger[0].SetNewKey("id_ui_profession_captain_male");
                        break;
                    case Jobmode.commercialAgent:
                        tooltipTrigger[0].enabled = true;
                        tooltipTrigger[0].SetNewKey("id_ui_profession_trade_male");
                        break;
                    case Jobmode.mayor:
                        tooltipTrigger[0].enabled = true;
                        tooltipTrigger[0].SetNewKey("id_ui_profession_mayor_male");
                        break;
                    case Jobmode.mayorCandidate:
                        tooltipTrigger[0].enabled = true;
                        tooltipTrigger[0].SetNewKey("id_ui_profession_diplomat_male");
                        break;
                }
            }
            // Death takes precedence over illness, because both share slot 1.
            if (_individual.dead)
            {
                icons[1].enabled = true;
                icons[1].sprite = SpriteManager.instance.deadIcon;
                tooltipTrigger[1].enabled = true;
                tooltipTrigger[1].SetNewKey("id_glossary_death");
            }
            else if (_individual.illnessDuration > 0)
            {
                icons[1].enabled = true;
                icons[1].sprite = SpriteManager.instance.illIcon;
                tooltipTrigger[1].enabled = true;
                tooltipTrigger[1].SetNewKey("id_glossary_mortallyill");
            }
            if (_individual.pregnant > 0)
            {
                icons[2].enabled = true;
                icons[2].sprite = SpriteManager.instance.pregnantIcon;
                tooltipTrigger[2].enabled = true;
                tooltipTrigger[2].SetNewKey("id_glossary_pregnant");
            }
            if (_individual.spouse != null)
            {
                icons[3].enabled = true;
                icons[3].sprite = SpriteManager.instance.marriedIcon;
                tooltipTrigger[3].enabled = true;
                tooltipTrigger[3].SetNewKey("id_marry");
            }
            // Slot 4 shows the heir icon for the family's current heir. It shows the no-heir icon
            // for the paterfamilias when GetCurrentHeir returns null, and stays hidden for
            // everyone else.
            if (_individual.family.GetCurrentHeir() == _individual)
            {
                icons[4].enabled = true;
                icons[4].sprite = SpriteManager.instance.heirIcon;
                tooltipTrigger[4].enabled = true;
                if (individual.male)
                {
                    tooltipTrigger[4].SetNewKey("id_family_heir_male");
                }
                else
                {
                    tooltipTrigger[4].SetNewKey("id_family_heir_female");
                }
            }
            else if (_individual.family.paterfamilias == _individual && _individual.family.GetCurrentHeir() == null)
            {
                icons[4].enabled = true;
                icons[4].sprite = SpriteManager.instance.noHeirIcon;
                tooltipTrigger[4].enabled = true;
                tooltipTrigger[4].SetNewKey("id_tooltip_no_heir");
            }
        }

        public void SetTown(Town _town)
        {
            zoomButton.gameObject.SetActive(StatusBar.instance.dropDownList.notInFamilyTree);
            mode = DropDownListMode.Towns;
            town = _town;
            // town.name is passed as a localization key, not shown as it is.
            text1.text = LocalizationManager.instance.GetLocalizedValue(town.name);
            text2.text = string.Empty;
            portrait.enabled = false;
            text3.text = string.Empty;
            text3Icon.enabled = false;
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].enabled = false;
                tooltipTrigger[i].enabled = false;
            }

            // Fire is checked before plague, so a town with both events running shows only the
            // fire icon in slot 0.
            if (EventController.instance.IsEventRunning(_town, EventController.EventType.ET_FIRE))
            {
                icons[0].enabled = true;
                icons[0].sprite = SpriteManager.instance.fireIcon;
                tooltipTrigger[0].enabled = true;
                tooltipTrigger[0].SetNewKey("id_glossary_townfire");
            }
            else if (EventController.instance.IsEventRunning(_town, EventController.EventType.ET_PLAGUE))
            {
                icons[0].enabled = true;
                icons[0].sprite = SpriteManager.instance.plagueIcon;
                tooltipTrigger[0].enabled = true;
                tooltipTrigger[0].SetNewKey("id_glossary_plague");
            }

            // Trade events are read from the council of the mayor's faction.
            FactionCouncil fc = CouncilManager.instance.GetCouncil(town.mayor.faction, null) as FactionCouncil;
            // Each trade-ban or customs action rewrites slot 1, so when several exist the one
            // visited last decides the icon and tooltip. Sprites are indexed by the target
            // faction's integer value.
            foreach (CCouncilAction a in fc.CouncilFactionData.tradeEvents.Values)
            {
                if (a is TradeBanBuy || a is TradeBanSell)
                {
                    icons[1].enabled = true;
                    icons[1].sprite = SpriteManager.instance.goodBanIcons[(int)a.TargetFaction];
                    tooltipTrigger[1].enabled = true;
                    if (a is TradeBanBuy)
                    {
                        tooltipTrigger[1].SetNewKey("id_message_tooltip_trade_ban_buy");
                    }
                    else
                    {
                        tooltipTrigger[1].SetNewKey("id_message_tooltip_trade_ban_sell");
                    }
                }
                else if (a is CustomBuy || a is CustomSell)
                {
                    icons[1].enabled = true;
                    icons[1].sprite = SpriteManager.instance.customsIcons[(int)a.TargetFaction];
                    tooltipTrigger[1].enabled = true;
                    if (a is CustomBuy)
                    {
                        tooltipTrigger[1].SetNewKey("id_message_tooltip_custom_buy");
                    }
                    else
                    {
                        tooltipTrigger[1].SetNewKey("id_message_title_custom_sell");
                    }
                }
            }

            // When mostNeededGood equals default(goodId), slot 2 stays hidden.
            if (town.townSimulation.mostNeededGood != default(goodId))
            {
                icons[2].enabled = true;
                icons[2].sprite = GameController.instance.GetIconFromGoodId(town.townSimulation.mostNeededGood);
                tooltipTrigger[2].enabled = true;
                // This tooltip gets its text directly instead of a key through SetNewKey: the
                // good's name key is registered at index 0, and the helper builds the text from
                // the template key.
                LocalizationDictionaryHelper ldh = new LocalizationDictionaryHelper();
                ldh.AddKeyForGood(GameController.instance.mBaseGoods[town.townSimulation.mostNeededGood].mGoodNameID, 0);
                tooltipTrigger[2].tooltipText = ldh.Replace("id_ui_tooltip_most_wanted_to_buy");
            }

            // Slot 3 always shows the town's first fertility entry; slot 4 shows the second entry
            // only when fertility2[0] is set.
            icons[3].enabled = true;
            icons[3].sprite = GameController.instance.GetIconFromFertility(town.GetFertilityFromNr(0));
            tooltipTrigger[3].enabled = true;
            tooltipTrigger[3].SetNewKey(GameController.instance.GetKeyFromFertility(town.GetFertilityFromNr(0)));

            if (town.townSimulation.fertility2[0] != null)
            {
                icons[4].enabled = true;
                icons[4].sprite = GameController.instance.GetIconFromFertility(town.GetFertilityFromNr(1));
                tooltipTrigger[4].enabled = true;
                tooltipTrigger[4].SetNewKey(GameController.instance.GetKeyFromFertility(town.GetFertilityFromNr(1)));
            }
        }

        /// <summary>
        /// Hanse town rows swap the text roles used by SetTown: text1 holds the mayor's full name,
        /// text2 the localized town name, and the portrait shows the mayor. All icon slots are
        /// cleared.
        /// </summary>
        public void SetHanseTown(Town _town)
        {
            zoomButton.gameObject.SetActive(StatusBar.instance.dropDownList.notInFamilyTree);
            mode = DropDownListMode.Hanse;
            town = _town;
            text2.text = LocalizationManager.instance.GetLocalizedValue(town.name);
            text1.text = town.mayor.CompleteName;
            portrait.enabled = true;
            portrait.texture = GameController.GetPortraitForIndividual(town.mayor);
            text3.text = string.Empty;
            text3Icon.enabled = false;
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].enabled = false;
                tooltipTrigger[i].enabled = false;
            }
        }

        /// <summary>
        /// Family rows use mode None, so the row's action methods do nothing for them. The standing
        /// goes to text2 as a percentage and the sub-standing goes to the slider; the slider and
        /// the help button are shown only for the player's family.
        /// </summary>
        public void SetHanseFamily(Family _family)
        {
            mode = DropDownListMode.None;
            family = _family;
            text1.text = LocalizationManager.instance.GetLocalizedValue("id_glossary_family") + " " + family.familyName;
            text2.text = family.FactionCouncilStanding + "%";
            familySubStanding.value = family.FactionCouncilSubStanding;

            familySubStanding.gameObject.SetActive(GameController.instance.playerFamily == _family);
            helpButton.gameObject.SetActive(GameController.instance.playerFamily == _family);
        }

        public void OnHelpButtonClicked()
        {
            GameController.instance.ui.dropDownList.ShowHelpText("id_tut_family_reputation");
        }

        /// <summary>
        /// A row that was ever set up for a convoy stays subscribed to it, so it unsubscribes here.
        /// </summary>
        private void OnDestroy()
        {
            if (convoy != null)
            {
                convoy.updatedStartTarget -= Refresh;
            }
        }

    }
