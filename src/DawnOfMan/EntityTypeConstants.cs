/*
 * Holds one reference per fixed entity id that game code needs, grouped as people, techs,
 * structures, transport, props, resources and activity props. Each one is exposed through a typed
 * getter. Every field wraps a string id in an EntityTypeRef of the expected type when the object
 * is constructed. Every getter returns that ref's Value on each call, so the object it yields is
 * whatever EntityTypeRef resolves for that id. Adding a constant takes both a field and a matching
 * getter.
 */
using MeldeMex;
namespace DawnOfMan
{
	/// <summary>
	/// Each field is set only by its initializer and never reassigned, so the ids stay fixed for
	/// the object's lifetime.
	/// </summary>
	public class EntityTypeConstants : TransientSingleton<EntityTypeConstants>
	{
		//	people
		private EntityTypeRef<HumanType>	mPrimitiveHumanType = new EntityTypeRef<HumanType>("primitive_human");

		//	techs
		private EntityTypeRef<TechType>		mCompositeToolsType = new EntityTypeRef<TechType>("composite_tools");
		private EntityTypeRef<TechType>		mPotteryType = new EntityTypeRef<TechType>("pottery");
		private EntityTypeRef<TechType>		mThatchingType = new EntityTypeRef<TechType>("thatching");
		private EntityTypeRef<TechType>		mCerealDomestication = new EntityTypeRef<TechType>("cereal_domestication");

		//	structures
		private EntityTypeRef<StructureType> mStablesType = new EntityTypeRef<StructureType>("stables");

		//	transport
		private EntityTypeRef<TransportType> mSledgeType = new EntityTypeRef<TransportType>("sledge");
		private EntityTypeRef<TransportType> mRollingMegalithType = new EntityTypeRef<TransportType>("rolling_megalith");
		private EntityTypeRef<TransportType> mCartType = new EntityTypeRef<TransportType>("cart");

		//	props
		private EntityTypeRef<ResourceType> mFishingRodType = new EntityTypeRef<ResourceType>("fishing_rod");
		private EntityTypeRef<ResourceType>	mSlingType = new EntityTypeRef<ResourceType>("sling");
		private EntityTypeRef<ResourceType>	mFlintType = new EntityTypeRef<ResourceType>("flint");
		private EntityTypeRef<ResourceType>	mMilkType = new EntityTypeRef<ResourceType>("milk");
		private EntityTypeRef<ResourceType>	mWoolType = new EntityTypeRef<ResourceType>("wool");
		private EntityTypeRef<ResourceType>	mLogType = new EntityTypeRef<ResourceType>("log");
		private EntityTypeRef<ResourceType> mMegalithEntityType = new EntityTypeRef<ResourceType>("megalith");
		private EntityTypeRef<ResourceType> mStoneEntityType = new EntityTypeRef<ResourceType>("stone");

		//	resources
		private EntityTypeRef<ResourceType>	mRawFishEntityType = new EntityTypeRef<ResourceType>("raw_fish");
		private EntityTypeRef<ResourceType>	mRawMeatEntityType = new EntityTypeRef<ResourceType>("raw_meat");
		private EntityTypeRef<ResourceType>	mGrainEntityType = new EntityTypeRef<ResourceType>("grain");
		private EntityTypeRef<ResourceType>	mPulsesEntityType = new EntityTypeRef<ResourceType>("pulses");
		private EntityTypeRef<ResourceType>	mBerriesEntityType = new EntityTypeRef<ResourceType>("berries");
		private EntityTypeRef<ResourceType>	mFruitEntityType = new EntityTypeRef<ResourceType>("fruit");
		private EntityTypeRef<ResourceType> mNutsEntityType = new EntityTypeRef<ResourceType>("nuts");
		private EntityTypeRef<ResourceType>	mWaterEntityType = new EntityTypeRef<ResourceType>("water");
		private EntityTypeRef<ResourceType>	mStrawEntityType = new EntityTypeRef<ResourceType>("straw");

		//	activities
		private EntityTypeRef<ResourceType> mPlantingProp = new EntityTypeRef<ResourceType>("wooden_spear");
		private EntityTypeRef<ResourceType> mCookingProp = new EntityTypeRef<ResourceType>("wooden_spear");

		/// <summary>
		/// Has no body; all setup happens in the field initializers above.
		/// </summary>
		public EntityTypeConstants() {}

		public HumanType getPrimitiveHumanType() { return mPrimitiveHumanType.Value; }

		//	activities
		public ResourceType	getPlantingProp()		{ return mPlantingProp.Value; }
		public ResourceType	getCookingProp()		{ return mCookingProp.Value; }

		//	resources
		public ResourceType	getRawFishType()		{ return mRawFishEntityType.Value; }
		public ResourceType	getRawMeatType()		{ return mRawMeatEntityType.Value; }
		public ResourceType	getWaterType()			{ return mWaterEntityType.Value; }
		public ResourceType	getStrawType()			{ return mStrawEntityType.Value; }
		public ResourceType	getMegalithType()		{ return mMegalithEntityType.Value; }
		public ResourceType	getLogType()			{ return mLogType.Value; }

		//	goods
		public ResourceType	getMilkType()			{ return mMilkType.Value; }
		public ResourceType	getFlintType()			{ return mFlintType.Value; }
		public ResourceType	getWoolType()			{ return mWoolType.Value; }
		public ResourceType	getStoneType()			{ return mStoneEntityType.Value; }

		//	props
		public ResourceType	getSlingType()			{ return mSlingType.Value; }
		public ResourceType	getFishingRodType()		{ return mFishingRodType.Value; }

		//	crops
		public ResourceType getGrainType()		{ return mGrainEntityType.Value; }
		public ResourceType getPulsesType()		{ return mPulsesEntityType.Value; }
		public ResourceType getBerriesType()	{ return mBerriesEntityType.Value; }
		public ResourceType getFruitType()		{ return mFruitEntityType.Value; }
		public ResourceType getNutsType()		{ return mNutsEntityType.Value; }

		//	techs
		public TechType getCompositeToolsType()			{ return mCompositeToolsType.Value; }
		public TechType getPotteryType()				{ return mPotteryType.Value; }
		public TechType getThatchingType()				{ return mThatchingType.Value; }
		/// <summary>
		/// Reads mCerealDomestication, the one tech field named without the Type suffix.
		/// </summary>
		public TechType getCerealDomesticationType()	{ return mCerealDomestication.Value; }

		//	structures
		public StructureType getStablesType()	{ return mStablesType.Value; }

		//	transport
		public TransportType getSledgeType() { return mSledgeType.Value; }
		public TransportType getRollingMegalithType() { return mRollingMegalithType.Value; }
		public TransportType getCartType() { return mCartType.Value; }
	}
}
