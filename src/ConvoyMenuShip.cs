/*
 * One ship slot of the convoy panel. SetShip fills the icon, name and sails, hull and crew sliders
 * from a ship, or shows an empty slot for null, and clicks and marks go back to the owning
 * ConvoyMenu under this slot's id.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConvoyMenuShip : MonoBehaviour
{
  public ConvoyMenu convoyMenu;
  public int id;
  public Text shipName;
  public Image shipIcon;
  public Image styledButtonHover;
  public Image leaveOverlay;
  public Slider healthSails;
  public Slider healthHull;
  public Slider healthCrew;
  /// <summary>
  /// The ship last given to SetShip, or null for an empty slot. ApplySplit reads it.
  /// </summary>
  public Ship currentShip;
  public GameObject objectsToHide;

  public void SelectShip()
  {
    SoundManager.instance.PlaySound("UI_click_button", false);
    this.convoyMenu.SelectShip(this.id);
  }

  /// <summary>
  /// Marked slots show the menu's leave icon and unmarked ones its stay icon.
  /// </summary>
  public void SetMarked(bool marked)
  {
    if (marked)
      this.leaveOverlay.sprite = this.convoyMenu.shipLeaveIcon;
    else
      this.leaveOverlay.sprite = this.convoyMenu.shipStayIcon;
  }

  public void SetShip(Ship ship)
  {
    // An empty slot hides its details and overlay and disables the icon button.
    if ((Object) ship == (Object) null)
    {
      this.objectsToHide.SetActive(false);
      this.shipIcon.sprite = SpriteManager.instance.emptyShip;
      this.shipIcon.GetComponent<StyledButton>().SetActive(false);
      this.styledButtonHover.sprite = SpriteManager.instance.emptyShip;
      this.leaveOverlay.gameObject.SetActive(false);
    }
    else
    {
      // Slot 0 uses the flagship sprite set, and every set is indexed by ship type.
      if (this.id == 0)
        this.shipIcon.sprite = SpriteManager.instance.flagShipTypeSprites[(int) ship.shipData.type];
      else
        this.shipIcon.sprite = SpriteManager.instance.shipTypeSprites[(int) ship.shipData.type];
      this.styledButtonHover.sprite = SpriteManager.instance.hoverShipTypeSprites[(int) ship.shipData.type];
      this.objectsToHide.SetActive(true);
      this.shipName.text = ship.mName;
      // Each slider's maximum is set before its value, so the value is not clamped against the old
      // maximum.
      this.healthSails.maxValue = (float) ship.shipData.maxSails;
      this.healthSails.value = (float) ship.shipData.sails;
      this.healthHull.maxValue = (float) ship.shipData.maxHull;
      this.healthHull.value = (float) ship.shipData.hull;
      this.healthCrew.maxValue = (float) ship.shipData.maxMoral;
      this.healthCrew.value = (float) ship.shipData.moral;
      this.leaveOverlay.gameObject.SetActive(true);
      this.shipIcon.GetComponent<StyledButton>().SetActive(true);
    }
    this.currentShip = ship;
  }
}
