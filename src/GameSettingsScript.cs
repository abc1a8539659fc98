/*
 * Scene component holding a GameSettings reference assigned in the inspector.
 */
using UnityEngine;

public class GameSettingsScript : MonoBehaviour
{
    #region препятствия
    //инстанс ГАМЕсеттингс
    public GameSettings GameSettings;
    #endregion
}
