/*
 * Provides handlers for a developer panel of tabs, each handler changing game state directly
 * through GameController, the UI's current town or selected individual, CouncilManager or
 * BattleManager. Awake caches the UI, publishes the static instance and opens tab 0. The active
 * tab index decides which selection name RefreshSelected shows, and it is refreshed on tab change
 * and on enable. Most individual and town handlers use the current selection without checking it
 * for null; the family handlers then refresh the individual view and the family drop-down so the
 * change shows at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DeveloperUI : MonoBehaviour
{
    public GameObject[] tabs;

    /// <summary>
    /// Only flipped here by ToggleImmortal; nothing in this class reads it.
    /// </summary>
    public bool immortalStartCharacter;

    UiMain ui;
    public static DeveloperUI instance;
    /// <summary>
    /// Only flipped by ToggleCamBorders; nothing in this class reads it.
    /// </summary>
    public bool CameraBordersOn = true;
    /// <summary>
    /// Starts true, so the first TogglePirates call disables pirates.
    /// </summary>
    bool piratesOn = true;

    public Text selectedObjectName;
    /// <summary>
    /// Index of the active tab, set by SetTab and used by RefreshSelected to pick which name to
    /// show.
    /// </summary>
    int id;

    void Awake ()
    {
        // ui must be assigned before SetTab so that the SetTab(0) call below refreshes the
        // selection name.
        ui = GameController.instance.ui;
        instance = this;
        SetTab(0);
    }

    void OnEnable ()
    {
        // Skips the refresh while the UI reference is still unset.
        if (ui == null)
        {
            return;
        }
        RefreshSelected();
    }

    void RefreshSelected()
    {
        // Tab 1 shows the localized town name, tab 2 clears the label and tab 3 shows the selected
        // individual's name. Any other tab, or a null selection, leaves the previous text in
        // place.
        switch (id)
        {
            case 1:
                if (ui.currentTown != null)
                {
                    selectedObjectName.text = LocalizationManager.instance.GetLocalizedValue(ui.currentTown.name);
                }
                break;
            case 2:
                selectedObjectName.text = string.Empty;
                break;
            case 3:
                if (ui.currentSelectedIndividual != null)
                {
                    selectedObjectName.text = ui.currentSelectedIndividual.name;
                }
                break;
            default:
                break;
        }
    }

    public void SetTab (int _id)
    {
        // Deactivates every tab before activating one, so exactly one stays visible; an index
        // outside the array throws after all tabs are already hidden.
        foreach (var item in tabs)
        {
            item.SetActive(false);    
        }
        tabs[_id].SetActive(true);
        id = _id;

        if (ui != null)
        {
            RefreshSelected();
        }
    }

    public void UnlockAmerica()
    {
        GameController.instance.DiscoverAmerica();
    }


    public void TogglePirates()
    {
        piratesOn = !piratesOn;
        if (piratesOn)
        {
            GameController.instance.pirateController.EnablePirates();
        }
        else
        {
            GameController.instance.pirateController.DisablePirates();
        }
    }

    public void ToggleImmortal()
    {
        immortalStartCharacter = !immortalStartCharacter;
    }

    public void GetReputation()
    {
        List<Individual> list = new List<Individual>();
        list.Add(GameController.instance.playerFamily.paterfamilias);

        // Raises the player family's standing by 100, passing a list that holds only its
        // paterfamilias.
        GameController.instance.playerFamily.council.CouncilFactionData.familyDiplomacy.ChangeStanding(GameController.instance.playerFamily, 100, list);
    }

    public void AddPeopleToTown()
    {
        // Adds 100 inhabitants to the current town and does nothing if none is selected.
        if (ui.currentTown != null)
        {
            ui.currentTown.townSimulation.ChangePopulation(100);
        }
    }

    public void RemovePeopleFromTown()
    {
        if (ui.currentTown != null)
        {
            ui.currentTown.townSimulation.ChangePopulation(-100);
        }
    }

    public void AddCustomToTown()
    {
        // Acts on the hanse council, not on the selected town.
        CouncilManager.instance.GetCouncil(factions.hanse, null).DoDummyCouncilCustom();
    }

    public void BanGoodsFromTown()
    {
        CouncilManager.instance.GetCouncil(factions.hanse, null).DoDummyCouncilBan();
    }

    public void ToggleCamBorders ()
    {
        CameraBordersOn = !CameraBordersOn;
    }

    public void AddMoney()
    {
        GameController.instance.ControlledPlayer.Money += 500;
    }

    public void InitElection()
    {
        // Has no null check, so a town must be selected first.
        ui.currentTown.Council.AskForNewMayor(true, null);
    }

    public void StartElectionGame()
    {
        // Asks for a new mayor first, then installs the selected individual, or the paterfamilias
        // if none is selected, as candidate. The candidate is recalled from its job and placed in
        // the town before PlayerElectionManual runs.
        ui.currentTown.Council.AskForNewMayor(true, null);

        Individual manager;
        if(ui.currentSelectedIndividual != null)
        {
            manager = ui.currentSelectedIndividual;
        }
        else
        {
            manager = GameController.instance.playerFamily.paterfamilias;
        }
        
        manager.RecallFromJob(false);
        
        ui.currentTown.mayorCandidate = manager;
        ui.currentTown.mayorCandidate.currentLocation = new Location(ui.currentTown);
        ui.currentTown.Council.PlayerElectionManual();
    }

    public void DebugPrintPriceList()
    {
        ui.currentTown.townSimulation.DebugPrintPriceList();
    }

    public void InitBattle ()
    {
        int number = 0;
        int enemyNumber = 0;

        Convoy[] allConvoys = FindObjectsOfType<Convoy>();

        List<Convoy> allEnemies = new List<Convoy>();
        List<Convoy> allAggressors = new List<Convoy>();

        // Skips the player's own convoys and records a convoy only when it has more ships than any
        // recorded so far, so the last entry is the largest. Example: ship counts 2, 1, 4, 4
        // record the 2 and the first 4, and that first 4-ship convoy is chosen. Convoys with no
        // ships are never recorded because enemyNumber starts at 0.
        foreach (Convoy item in allConvoys)
        {
            if (item.owner == GameController.instance.ControlledPlayer)
            {
                continue;
            }
            if (item.shipList.Count > enemyNumber)
            {
                allAggressors.Add(item);
                enemyNumber = item.shipList.Count;
            }
        }

        // A battle starts only when the player has a convoy selected and at least one other convoy
        // was recorded.
        if (GameController.instance.currentlySelectedConvoy != null && allAggressors.Count > 0)
        {
            BattleManager.instance.InitBattle(GameController.instance.currentlySelectedConvoy, allAggressors[allAggressors.Count - 1]);
        }
    }

    public void MarryRandom()
    {
        // The new spouse has the opposite sex, the same location and the same age as the selected
        // individual.
        Individual newSpouse = new Individual(!ui.currentSelectedIndividual.male, ui.currentSelectedIndividual.currentLocation, null,null,false, factions._num);
        newSpouse.age=ui.currentSelectedIndividual.age;
        ui.currentSelectedIndividual.Marry(newSpouse, true, false);
        GameController.instance.ui.individualView.UpdateWindow();
        GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
    }

    public void HaveAChild()
    {
        ui.currentSelectedIndividual.HaveAChild(false);
        GameController.instance.ui.individualView.UpdateWindow();
        GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
    }

    public void Die()
    {
       ui.currentSelectedIndividual.Die(null);
       GameController.instance.ui.individualView.UpdateWindow();
       GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
       GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);       
    }

    public void AgeOneYear()
    {
        // Twelve age units make one year here, which matches AgeTo20 setting 240 = 20 × 12.
        ui.currentSelectedIndividual.age += 12;
        GameController.instance.ui.individualView.UpdateWindow();
        GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
    }

    public void AgeTo20()
    {
        ui.currentSelectedIndividual.age = 240;
        GameController.instance.ui.individualView.UpdateWindow();
        GameController.instance.ui.individualView.marriageScreen.UpdateWindow();
    }

    public void Get5Daughters20YearsOld()
    {
        Individual temp;
        for(int i=0;i<5;i++)
        {
            // The parent arguments are swapped by sex, so the male always comes first; the spouse
            // argument may be null.
            if (ui.currentSelectedIndividual.male)
                temp = new Individual(false, ui.currentSelectedIndividual.currentLocation, ui.currentSelectedIndividual, ui.currentSelectedIndividual.spouse, false, factions._num);
            else
                temp = new Individual(false, ui.currentSelectedIndividual.currentLocation, ui.currentSelectedIndividual.spouse, ui.currentSelectedIndividual, false, factions._num);

            // Each daughter is linked both ways: added to each existing parent's children, given
            // the family and registered with it. Unlike the other family handlers, no window is
            // refreshed afterward.
            if(ui.currentSelectedIndividual.spouse != null)
                ui.currentSelectedIndividual.spouse.children.Add(temp);
            
            ui.currentSelectedIndividual.children.Add(temp);
            temp.family = ui.currentSelectedIndividual.family;
            ui.currentSelectedIndividual.family.AddFamilyMember(temp);
            temp.age = 240;
        }
    }
}
