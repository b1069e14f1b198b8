/*
 * Transaction panel with two serialized text fields. CloseTransactionPanel hides it by
 * deactivating its own object.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;


public class DevReceipts : MonoBehaviour
{
    [SerializeField] private Text TransactionInfo;
    [SerializeField] private Text TransactionList;

    public void LogAllTransactions()
    {
    }

    public void CloseTransactionPanel()
    {
        this.gameObject.SetActive(false);
    }
}
