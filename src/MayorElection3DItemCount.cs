/*
 * Writes a count onto a 3D text. The player's side shows the number, or nothing for -1, while any
 * other side always shows a question mark.
 */
using UnityEngine;

public class MayorElection3DItemCount : MonoBehaviour
{
    public TextMesh countText;

    public void SetCount(bool isPlayer, int count)
    {
        if(isPlayer)
        {
            if (count == -1)
            {
                countText.text = string.Empty;
            }
            else
            {
                countText.text = count.ToString();
            }
        }
        else
        {
            countText.text = "?";
        }
    }
}
