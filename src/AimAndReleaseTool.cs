using System;
using Maximinus;
using Microsoft.Xna.Framework;

namespace Boulder
{
   /// <summary>
   /// A tool used in two steps: pressing B starts aiming (the stick aims, the player stands
   /// still), releasing B shoots. A tool with a projectile stays in Shooting until the projectile
   /// stops.
   /// </summary>
   public class AimAndReleaseTool : Tool
   {
      public enum Status
      {
         None,
         Aiming,
         Shooting,
         AfterProjectileStopped
      }

      public Status status;
      /// <summary>
      /// Pixels per frame of the projectile; 0 for tools that shoot nothing that travels.
      /// </summary>
      protected readonly float ProjectileSpeed;

      public AimAndReleaseTool(Tool.ID id, Rectangle iconRect, Rectangle imageRect, float projectileSpeed, bool drawAboveCharacter, string description, int price, float reloadTime, float ratioNeededByShot, bool holdToUse)
         : base(id, iconRect, imageRect, drawAboveCharacter, description, price, reloadTime, ratioNeededByShot, holdToUse)
      {
         ProjectileSpeed = projectileSpeed;
         status = Status.None;
      }

      public override void Reset()
      {
         base.Reset();
         status = Status.None;
      }

      public override void OnLaunch()
      {
         base.OnLaunch();
         status = Status.Aiming;
      }

      public override void Activate(Maximinus.Utils.Input.PressOrRelease pressOrRelease)
      {
         if (pressOrRelease == Maximinus.Utils.Input.PressOrRelease.Press)
         {
            // Aiming starts only when a shot is available, so a release always has one to fire;
            // a refused press flashes the gauge. A projectile that has just stopped leaves the
            // tool free, so that frame takes a press too.
            if ((status == Status.None || status == Status.AfterProjectileStopped) && rateOfFire.CanShoot(true))
               OnLaunch();
         }
         else if (status == Status.Aiming)
         {
            status = Status.Shooting;
            OnProjectileLaunch();
         }
      }

      /// <summary>
      /// The shot leaves on the release; the aim markers fade out.
      /// </summary>
      protected virtual void OnProjectileLaunch()
      {
         Transition.Shown = false;
      }

      /// <summary>
      /// Tools with a travelling projectile say here when it has stopped.
      /// </summary>
      protected virtual bool ProjectileStopped
      {
         get { return true; }
      }

      /// <summary>
      /// Steps the status once per frame, from the draw pass of the tool.
      /// </summary>
      public void AimAndShootLogic()
      {
         switch (status)
         {
            case Status.Aiming:
               // B stopped being held without a release reaching the tool (the hold is cleared
               // when gameplay pauses, or the player died): the aim is dropped, nothing fires.
               if (!Statics.mainChar.WantedActivateBis || !Statics.mainChar.Alive)
               {
                  status = Status.None;
                  Transition.Shown = false;
               }
               break;
            case Status.Shooting:
               if (ProjectileStopped)
                  status = Status.AfterProjectileStopped;
               break;
            case Status.AfterProjectileStopped:
               status = Status.None;
               break;
         }
         IsCurrentlyLaunched = status != Status.None;
      }

      public override bool InhibitDirection
      {
         // The stick aims instead of steering while aiming.
         get { return status == Status.Aiming; }
      }
   }
}
