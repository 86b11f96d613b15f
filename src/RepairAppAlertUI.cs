/*
 * Alert panel that starts hidden; Show and Hide toggle its GameObject, OK dispatches
 * "REPAIR_RESTART_GAME" with true through EventDispatcher, and Cancel only hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RepairAppAlertUI : MonoBehaviour
{
    public Button OK_btn;

    public Button Cancel_btn;

    public Text contentTxt;

    private bool isRepairAppOver = false;

    private void Awake()
    {
        // Hiding in Awake keeps the panel invisible until a caller invokes Show.
        this.Hide();
    }

    private void Start()
    {
        this.OK_btn.onClick.AddListener(delegate ()
        {
            EventDispatcher.DispatchEventMainThread("REPAIR_RESTART_GAME", new object[]
            {
                true
            });
        });
        this.Cancel_btn.onClick.AddListener(delegate ()
        {
            // Cancel sends no event.
            this.Hide();
        });
    }

    private void Update()
    {
    }

    public void Show()
    {
        base.gameObject.SetActive(true);
    }

    public void Hide()
    {
        base.gameObject.SetActive(false);
    }
}
