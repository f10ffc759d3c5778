using Microsoft.Xna.Framework;

namespace GameSample.Zombies
{
    // defines interface for player or enemy shooting
    public interface IWeaponHandler
    {
        /// <summary>
        /// Shared by players and enemies so weapon code can shoot without knowing which one is
        /// firing.
        /// </summary>
        float Rotation { get; }
        Vector2 Position { get; }
        Vector3 CurrentWeaponHandlePosition { get; }

        Weapon getCurrentWeapon();
        /// <summary>
        /// The flag selects whether weapon accuracy perturbs the direction.
        /// </summary>
        Vector2 getShootDirection(bool isAffectedByAccuracy);
        Vector2 getShootDirection();
        float ReloadingSpeed { get; }
        // shooting while running - your movement vector
        Vector2 MovementVector { get; }
        // angle of shot projectiles
        float getShootAngle();
    }
}
