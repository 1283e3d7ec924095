/*
 * Holds references for a relay invite screen: a user, header and description labels, buttons and a
 * run info parent.
 */
using UnityEngine;

public class NGUIScreen_RelayInvite : NGUIScreen_Base
{
    private CylelinUser user;
	public UILabel header;
    public UILabel description;
    public GameObject cancelBtn;
	private GameObject continueBtn;
    public GameObject runInfoParent;
}
