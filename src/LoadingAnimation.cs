using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
    [SerializeField] LoadingMusicalNotes[] notes;

    [Space]

    public bool isOccupied; /*If a note is still on screen, wait until that note is not shown anymore.*/

    void OnEnable()
    {
        this.isOccupied = true; /*Set to true so the first note doesnt jump on screen.*/ 
    }

    void Update()
    {
        if (isOccupied)
            return; /*Avoid overlaping.*/

        notes[UnityEngine.Random.Range(0, notes.Length)].gameObject.SetActive(true);
    }

    void Occupied() => isOccupied = true;
    void Free() => isOccupied = false;

    public void MarkAsOccupied(bool occupied) => isOccupied = occupied;
}
