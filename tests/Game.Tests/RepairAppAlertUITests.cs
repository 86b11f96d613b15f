/*
 * Checks that the repair alert starts inactive and becomes active on Show. OK dispatches
 * REPAIR_RESTART_GAME with a single true argument and leaves the dialog open. Cancel deactivates
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RepairAppAlertUITests : GameTest
{
    [Fact]
    public void HiddenUntilShownThenOKAsksForARestartAndCancelHides()
    {
        GameObject go = new GameObject("RepairAppAlertUI");
        RepairAppAlertUI dialog = go.AddComponent<RepairAppAlertUI>();
        dialog.OK_btn = new GameObject("OK_btn").AddComponent<Button>();
        dialog.Cancel_btn = new GameObject("Cancel_btn").AddComponent<Button>();
        Assert.False(go.activeSelf);
        List<object[]> restart = Listen("REPAIR_RESTART_GAME");
        dialog.Show();
        Assert.True(go.activeSelf);
        // Frames are run around the click because main-thread dispatches only reach listeners at
        // the next frame, as the dispatcher tests show.
        PlayerLoop.RunFrame(20);
        dialog.OK_btn.onClick.Invoke();
        PlayerLoop.RunFrame(20);
        Assert.Equal(new object[] { true }, Assert.Single(restart));
        Assert.True(go.activeSelf);
        dialog.Cancel_btn.onClick.Invoke();
        Assert.False(go.activeSelf);
    }
}
