/*
 * Enables or disables components from GameSettings. Each entry's component is enabled when its own
 * setting or any setting in its settingOr list is on. The entries are evaluated once in Awake and
 * again on every onChanged while this object is enabled.
 */
using UnityEngine;

public class GameSettingsSentinal : MonoBehaviour
{
    [SerializeField]
    private Sentinal[] sentinalSettings;

    [System.Serializable]
    public struct Sentinal
    {
        public GameSettings.Setting setting;
        public GameSettings.Setting[] settingOr;
        public MonoBehaviour component;
    }

    private void Awake()
    {
        GameSettings_onChanged();
    }

    private void OnEnable()
    {
        GameSettings.onChanged += GameSettings_onChanged;
    }

    private void OnDisable()
    {
        GameSettings.onChanged -= GameSettings_onChanged;
    }

    private void GameSettings_onChanged()
    {
        // b is reassigned for every entry, so one entry's result never carries into the next. For
        // example, with setting off and one settingOr entry on, the component ends enabled. A null
        // settingOr list is skipped, leaving only the main setting.
        bool b = false;
        for (int i = 0; i < sentinalSettings.Length; i++)
        {
            if (GameSettings.Check(sentinalSettings[i].setting))
            {
                b = GameSettings.Check(sentinalSettings[i].setting);
            }
            else
            {
                b = false;
            }
            if (sentinalSettings[i].settingOr != null) {
                for (int j = 0; j < sentinalSettings[i].settingOr.Length; j++)
                {
                    b = b || GameSettings.Check(sentinalSettings[i].settingOr[j]);
                }
            }

            sentinalSettings[i].component.enabled = b;
        }
    }



}
