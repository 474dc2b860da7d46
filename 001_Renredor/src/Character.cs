/*
 * Gathers the character's sibling components once in Awake and exposes them to other code. Each
 * frame it checks the health component, and once the character is dead it turns off the animator
 * and health components and hides the name, health and mana bars.
 */
using Proyect_Syvetec.Scripts;
using UnityEngine;

public class Character : MonoBehaviour
{
    public CharacterName CharacterName { get; private set; }
    public CharacterHealth CharacterHealth { get; private set; }
    public PlayerAnimator PlayerAnimator { get; private set; }
    public CharacterMana CharacterMana { get; set; }
    public CharacterExperience CharacterExperience { get; set; }
    public CharacterAttack CharacterAttack { get; set; }
    public PlayerMovement PlayerMovement { get; set; }

    private void Awake()
    {
        CharacterName = GetComponent<CharacterName>();
        CharacterHealth = GetComponent<CharacterHealth>();
        PlayerAnimator = GetComponent<PlayerAnimator>();
        CharacterMana = GetComponent<CharacterMana>();
        CharacterExperience = GetComponent<CharacterExperience>();
        PlayerMovement = GetComponent<PlayerMovement>();
        CharacterAttack = GetComponent<CharacterAttack>();
    }

    void Update()
    {
        // While Death stays true this repeats every frame, so the bars are hidden again each
        // frame. Awake must have found CharacterHealth, PlayerAnimator, CharacterName and
        // CharacterMana on this object.
        if (CharacterHealth.Death)
        {
            PlayerAnimator.enabled = false;
            CharacterHealth.enabled = false;
            CharacterName.HideNameBar();
            HideHealthBar();
            HideManaBar();
        }
    }

    public void HideBars()
    {
        CharacterName.HideNameBar();
        CharacterHealth.healthBar.HideHealthBar();
        CharacterMana.manaBar.gameObject.SetActive(false);
    }

    void HideHealthBar()
    {
        CharacterHealth.healthBar.HideHealthBar();
    }

    void HideManaBar()
    {
        CharacterMana.manaBar.gameObject.SetActive(false);
    }

    public void RestorePlayer()
    {
        PlayerAnimator.RestoreCharacter();
        CharacterHealth.RestoreCharacter();
    }
}
