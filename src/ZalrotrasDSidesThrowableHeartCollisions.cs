namespace Celeste.Mod.ZalrotrasDSides
{
    partial class ZalrotrasDSidesThrowableHeart
    {
        // A wall sends the loose heart back at under half its speed.
        void OnCollideH(CollisionData data)
        {
            if (this.bounceSfxDelay <= 0f)
            {
                Audio.Play("event:/game/general/crystalheart_bounce", this.Position);
                this.bounceSfxDelay = 0.1f;
            }
            this.Speed.X *= -0.4f;
        }

        // A floor or a ceiling stops it where it meets it; only a hard hit, faster than the 30 of
        // an arc's top, sounds, so a heart at rest on a floor stays quiet.
        void OnCollideV(CollisionData data)
        {
            if (this.hardVerticalHitSoundCooldown <= 0f && System.Math.Abs(this.Speed.Y) > 30f)
            {
                Audio.Play("event:/game/general/crystalheart_bounce", this.Position);
                this.hardVerticalHitSoundCooldown = 0.5f;
            }
            this.Speed.Y = 0f;
        }
    }
}
