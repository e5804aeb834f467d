/*
 * Fires pooled bullets from the object it sits on. Awake, through WeHaveAllTheStuff, creates
 * bulletClipSize bullet objects parented to the gun, each with a Bullet_True holding the gun's
 * ballistic, ricochet and trail settings, and Update indexes those arrays, so it relies on Awake
 * having run. On a shot Update takes the bullet at bulletsCounter, detaches it, copies the
 * settings again, aims it and activates or restarts it. bulletsCounter counts down from
 * bulletClipSize - 1 to -1, and a reload sets it back to the top.
 */
using UnityEngine;
using System;

namespace TrueBullet
{
	public class Gun_True : MonoBehaviour 
	{
		/// <summary>
		/// Offsets added to the unit forward vector along up and right before the bullet is
		/// rotated; at the 0.01 maximum the turn is atan(0.01), about 0.57 degrees.
		/// </summary>
		[Range(0,0.01f)]
		public float upAim, rightAim;
		/// <summary>
		/// Must be at least 1: the pool and the arrays are sized from it, the counter reset from the pool.
		/// </summary>
		public int bulletClipSize=16;
		public float bulletSpeed=64, bulletMass = 0.009f, bulletDiameter = 0.009f, bulletLifeTime = 16;
		[Range(0,8)]
		public float hollywoodFactor=1;
		[Range(0.05f,0.3f)]
		public float fireCycleTime=0.15f;
		[Range(0,1)]
		public float ricochetFactor=0.5f, ricochetSoundVolume=0.3f, gunSoundVolume=0.5f;
		[Range(0,1)]
		public float Cd=0.3f;
		[Range(0,5)]
		public int ricochetMaxBounces=2;
		public float bulletMarkSize=0.2f;
		public bool autoReload=true, automaticGun=true;
		Vector3 gunVelocity;
		public Transform bulletMeshPrefab, trailRendererPrefab;
		public AudioClip gunSound;
		/// <summary>
		/// BulletScript[i] is the Bullet_True on bullets[i]; both arrays share length and index.
		/// </summary>
		Bullet_True[] BulletScript;
		/// <summary>
		/// Index of the next bullet to fire; -1 means the clip is empty.
		/// </summary>
		[HideInInspector]public int bulletsCounter;
		public Material bulletMarkMaterial;
		/// <summary>
		/// While true, Update never fires, but it still tracks gun velocity and handles reloads.
		/// </summary>
		[HideInInspector]public bool inhibitFire;
		public Transform ricochetAudioPrefab;
		public AudioClip[] ricochetSounds;
		[HideInInspector]public Transform[] bullets;
		/// <summary>
		/// worldBallisticData builds the aim frame from the gravity direction instead of the gun's
		/// own right and up axes.
		/// </summary>
		[SerializeField]bool noGravityDrop, useSpinDrift, useVelocityDependentCd, useFixedAirdensity = true, worldBallisticData;
		AudioSource audioSource;
		Vector3 lastGunPosition, lastGunVelocity;
		float fireTime;
		void Awake()
		{
			// Make sure we have all components (find them if not assigned):
			WeHaveAllTheStuff();
			// Seeds the last position so the first velocity estimate measures real movement, not
			// the distance from the origin.
			lastGunPosition = transform.position;
		}

		void Start()
		{
			if (!Environment_True.active)
				Debug.LogWarning("There is no Environment script in the scene.\nAdd it to the ground, or just any game object.\n");
		}

		void Update () 
		{
			bool fire = false;
			if (!inhibitFire)
			{
				// && binds tighter than ||, so a fresh press fires whatever the time since the
				// last shot, and only a held button on an automatic gun waits for fireCycleTime;
				// at 0.15 that is at most about 6.7 held shots per second.
				if(Input.GetButtonDown("Fire1") || automaticGun && Input.GetButton("Fire1") 
					&& Time.time - fireTime > fireCycleTime)	
				{
					fire = true;
					fireTime = Time.time;
				}
			}
			bool reload = false;
			if (Input.GetKeyDown(KeyCode.R))
				reload = true;

			/////////  Estimate gun velocity:
			gunVelocity = (transform.position - lastGunPosition)/Time.deltaTime;
			// Keeps 75% of the previous estimate: from 0 with a raw 4 units/s the value becomes 1,
			// then 1.75 on the next frame.
			gunVelocity = Vector3.Lerp(lastGunVelocity, gunVelocity, 0.25f);  // lerp to avoid framerate dependent jumps
			lastGunVelocity = gunVelocity;
			// Stored after the estimate so the next frame measures only its own movement.
			lastGunPosition = transform.position;
			//////////

			//  Automatic reload:
			if(reload)
			{
				// R refills at any time, even mid-clip, and takes precedence over the empty check
				// in the same frame.
				bulletsCounter = bullets.Length - 1;
			}
			else if (bulletsCounter == -1) 
			{
				// With autoReload an empty clip refills in this frame and the pending shot still
				// goes out; without it the shot is dropped until R is pressed.
				if (autoReload)
					bulletsCounter = bullets.Length - 1;
				else
					fire = false;
			}

			if (fire) 
			{
				audioSource.PlayOneShot(gunSound, gunSoundVolume);  // Gun sound
				bullets [bulletsCounter].parent = null;  // Recoil and other stuff might influence the parent (gun), so uncouple it.
				BulletScript [bulletsCounter].gunVelocity = gunVelocity;
				// Pass on the data for bullet script variables copied from there to each bullet script, which can be set in the inspector
				BulletScript [bulletsCounter].ricochetSounds = ricochetSounds;
				BulletScript [bulletsCounter].ricochetFactor = ricochetFactor;
				BulletScript [bulletsCounter].ricochetMaxBounces = ricochetMaxBounces;
				BulletScript [bulletsCounter].ricochetSoundVolume = ricochetSoundVolume;
				BulletScript [bulletsCounter].bulletMarkMaterial = bulletMarkMaterial;
				BulletScript [bulletsCounter].bulletMarkSize = bulletMarkSize;
				BulletScript [bulletsCounter].noGravityDrop = noGravityDrop;
				BulletScript [bulletsCounter].bulletLifeTime = bulletLifeTime;  // Actually this is already copied
				BulletScript [bulletsCounter].bulletSpeed = bulletSpeed;  // Actually this is already copied
				BulletScript [bulletsCounter].bulletMass = bulletMass;
				BulletScript [bulletsCounter].hollywoodFactor = hollywoodFactor;
				BulletScript [bulletsCounter].Cd = Cd;
				BulletScript [bulletsCounter].d = bulletDiameter;
				BulletScript [bulletsCounter].useFixedAirdensity = useFixedAirdensity;
				BulletScript [bulletsCounter].ricochetScript = GetComponent<GoodRicochets_True> ();  // The bullet script gets its ricochets script
				// Both optional features are cleared first, so a reused bullet never keeps a
				// setting from an earlier shot; each is switched on only if its flag is set and
				// the assignment inside the if finds the component on the gun.
				BulletScript[bulletsCounter].useSpinDrift = false;
				if (useSpinDrift) 
				{
					if (BulletScript [bulletsCounter].spinDriftScript = GetComponent<SpinDrift_True> ()) 
						BulletScript [bulletsCounter].useSpinDrift = true;
				}
				BulletScript[bulletsCounter].useVelocityDependentCd = false;
				if (useVelocityDependentCd) 
				{
					if (BulletScript [bulletsCounter].Cd_Script = GetComponent<VelocityDependentCd_True> ())
						BulletScript [bulletsCounter].useVelocityDependentCd = true;  // If the script can't be found, no velocity dependent Cd
				}
				// Trail renderer must be pre turned off when gun is enabled (this avoids  unwanted line for just being active
				if (BulletScript [bulletsCounter].trailRenderer) 
				{
					// Saves the renderer's trail time and sets the renderer to 0; bullets without
					// a trail get two fixed timesteps, 0.04 s at a 0.02 s step.
					BulletScript [bulletsCounter].trailRendererTime = BulletScript [bulletsCounter].trailRenderer.time;
					BulletScript [bulletsCounter].trailRenderer.time = 0;
				} 
				else
					BulletScript [bulletsCounter].trailRendererTime = 2 * Time.fixedDeltaTime;

				if (worldBallisticData)
				{
					// Right is forward crossed with the gravity direction, so it ignores the gun's
					// roll; up is forward crossed with that right, already unit length because
					// both factors are unit and perpendicular.
					BulletScript [bulletsCounter].aimRight_Hat = Vector3.Cross(transform.forward, Environment_True.gravity_Hat_s).normalized;
					BulletScript [bulletsCounter].aimUp_Hat = Vector3.Cross(transform.forward, BulletScript [bulletsCounter].aimRight_Hat);
					BulletScript [bulletsCounter].aimForward_Hat = transform.forward;
					Vector3 inGameRight_Hat = Vector3.Cross(transform.forward, Environment_True.gravity_s).normalized;
					// Both normalized because the cross products use unnormalized gravity_s.
					Vector3 inGameUp_Hat = Vector3.Cross(transform.forward, inGameRight_Hat).normalized;
					bullets[bulletsCounter].rotation = Quaternion.LookRotation (transform.forward
					                                                            + inGameUp_Hat * upAim +
					                                                            +inGameRight_Hat * rightAim, inGameUp_Hat);
					bullets[bulletsCounter].position = transform.position;

				} 
				else
				{
					// Here the aim frame is the gun's own axes, so rolling the gun rolls the aim
					// offsets too.
					BulletScript [bulletsCounter].aimForward_Hat = transform.forward;
					BulletScript [bulletsCounter].aimRight_Hat = transform.right;
					BulletScript [bulletsCounter].aimUp_Hat = transform.up;
					bullets[bulletsCounter].rotation = Quaternion.LookRotation (transform.forward+transform.up*upAim+transform.right*rightAim ,
						transform.up);
					bullets[bulletsCounter].position = transform.position;
				}
				// A bullet still active from an earlier shot is restarted by hiding its mesh and
				// calling OnEnable directly, since SetActive(true) on an active object does not
				// raise OnEnable.
				if (!BulletScript [bulletsCounter].gameObject.activeSelf)
					BulletScript [bulletsCounter].gameObject.SetActive (true);
				else 
				{
					if (BulletScript [bulletsCounter].bulletMesh)
						BulletScript [bulletsCounter].bulletMesh.enabled=false;
					BulletScript [bulletsCounter].OnEnable ();
				}
				// After the last bullet the counter is -1, which the reload logic handles on the
				// next frame.
				bulletsCounter--;
			}
		}

		/// <summary>
		/// Prepares audio, checks cameras and builds the bullet pool; it returns true on every path
		/// and Awake ignores the result.
		/// </summary>
		bool WeHaveAllTheStuff()
		{
			if (!(audioSource =GetComponentInChildren<AudioSource> ()))
			{
				GameObject audioPositionGo = new GameObject ("audioPosition");
				// The source is placed half a unit right and down, but spatialBlend 0 makes it
				// fully 2D, so the position does not change the sound.
				audioPositionGo.transform.position = transform.position + (transform.right - transform.up) * 0.5f;
				audioPositionGo.transform.parent = transform;
				audioSource = audioPositionGo.AddComponent<AudioSource>();
				audioSource.volume = 1;
				audioSource.spatialBlend = 0;
				audioSource.playOnAwake = false;
			}
			if (GetComponent<Camera>()) 
			{
				Transform thisTransform = GetComponent<Camera>().transform;
				if (!thisTransform.tag.Equals("MainCamera"))
				{
					Debug.LogWarning("Tag " + thisTransform.name + " \"MainCamera\"\n");
				}			
			}
			if (!Camera.main)
			{
				Debug.LogWarning("There is no main Camera in the scene\n");
			}
			if (!audioSource.clip && gunSound) 
			{
				audioSource.clip = gunSound;
			}

			// Array.Resize creates the arrays when they are null, so both pools get bulletClipSize
			// slots.
			Array.Resize<Transform> (ref bullets, bulletClipSize);
			Array.Resize<Bullet_True> (ref BulletScript, bulletClipSize);
			for (int i = 0; i < bulletClipSize; i++) 
			{
				if (bulletMeshPrefab) 
				{
					bullets [i] = Instantiate (bulletMeshPrefab);
					bullets [i].parent = transform;
					bullets [i].localPosition = Vector3.zero;
					bullets [i].rotation = transform.rotation;
					// Prefab bullets start with their renderer disabled, parented at the gun's
					// origin.
					bullets[i].GetComponentInChildren<Renderer>().enabled=false;
				} 
				else 
				{
					// Without a prefab each bullet is an empty object, so its bulletMesh below is
					// null.
					bullets [i] = new GameObject ("bullet" + i).transform;
					bullets [i].parent = transform;
					bullets [i].localPosition = Vector3.zero;
				}
				BulletScript [i] = bullets [i].gameObject.AddComponent<Bullet_True> ();
				BulletScript [i].parent = transform;
				BulletScript [i].bulletMesh = bullets [i].GetComponentInChildren<Renderer> ();
				BulletScript [i].ricochetSounds=ricochetSounds;
				BulletScript [i].ricochetSoundVolume=ricochetSoundVolume;
				BulletScript [i].ricochetFactor=ricochetFactor;
				BulletScript [i].ricochetMaxBounces=ricochetMaxBounces;
				BulletScript [i].bulletMarkMaterial=bulletMarkMaterial;
				BulletScript [i].bulletMarkSize=bulletMarkSize;
				BulletScript [i].noGravityDrop=noGravityDrop;
				BulletScript [i].bulletLifeTime=bulletLifeTime;
				BulletScript [i].bulletSpeed=bulletSpeed;
				BulletScript [i].bulletMass=bulletMass;
				BulletScript [i].hollywoodFactor=hollywoodFactor;
				BulletScript [i].Cd=Cd;
				BulletScript [i].d=bulletDiameter;
				BulletScript [i].useFixedAirdensity=useFixedAirdensity;
				//ricochet audio prefab optional now
				if (ricochetAudioPrefab) 
				{
					BulletScript [i].ricochetAudioPrefab = ricochetAudioPrefab;
				}
				// Spin drift must be computed at specific shot data and it's too laborious to do it for every shot
				// Thus we just warn if the script is not present
				if ((BulletScript [i].spinDriftScript = GetComponent<SpinDrift_True> ()) && useSpinDrift)
				{
					BulletScript [i].useSpinDrift = true;
				} else if (useSpinDrift) 
				{
					Debug.Log("No SpinDrift script on " + this.name + ".\nSpin drift cannot be used\n");
				}
				// Cd dependent on velocity:
				if ((BulletScript [i].Cd_Script = GetComponent<VelocityDependentCd_True> ()) && useVelocityDependentCd) 
				{
					BulletScript [i].useVelocityDependentCd = true;  
				} 
				else if (useVelocityDependentCd) 
				{
					Debug.Log("No VelocityDependentCd script on " + this.name + ".\nVelocity dependent Cd cannot be used\n");
				}
				if (trailRendererPrefab) 
				{
					Transform trailTransform = Instantiate (trailRendererPrefab);
					trailTransform.parent = bullets [i];
					trailTransform.localPosition = Vector3.zero;
					trailTransform.rotation = transform.rotation;
					trailTransform.gameObject.SetActive (true);
					BulletScript [i].trailRenderer = trailTransform.GetComponentInChildren<TrailRenderer> ();
				} 
				else
					BulletScript [i].trailRendererTime = 2 * Time.fixedDeltaTime;				
			}
			// Fills the clip; the first shot uses the highest index.
			bulletsCounter = bulletClipSize - 1;
			return true;
		}

	}
}
