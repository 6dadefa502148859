/*
 * Registers how NetCode ghost replication handles each of 81 component types in the world where
 * this system is created. Each type gets one ComponentTypeSerializationStrategy, each of the 58
 * types that are actually sent gets one serializer, and the player input component is linked to
 * its input buffer. All of it happens in OnCreate, which writes through a ref into the
 * GhostComponentSerializerCollectionData singleton, so that singleton must exist before this
 * system is created. The CreateAfter and CreateBefore attributes fix that creation order, and
 * OnUpdate afterwards only switches the system off. Serializer calls follow the strategy order,
 * with the 22 server-only types and the bare input component left out.
 */
namespace Pelberio.Shared.Generated
{
    /// <summary>
    /// The registration runs as an ISystem struct. BurstCompile here lets Burst compile the marked
    /// OnUpdate. OnCreate carries no BurstCompile, so it runs as managed code, which is where the
    /// managed serializer GetState calls happen.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    [global::Unity.Entities.UpdateInGroup(typeof(global::Unity.NetCode.GhostComponentSerializerCollectionSystemGroup))]
    [global::Unity.Entities.CreateAfter(typeof(global::Unity.NetCode.GhostComponentSerializerCollectionSystemGroup))]
    [global::Unity.Entities.CreateBefore(typeof(global::Unity.NetCode.DefaultVariantSystemGroup))]
    [global::Unity.Entities.BakingVersion(true)]
    public struct GhostComponentSerializerRegistrationSystem : global::Unity.Entities.ISystem, global::Unity.NetCode.IGhostComponentSerializerRegistration
    {
        /// <summary>
        /// Everything is registered once, at creation, in three steps. First comes one strategy per
        /// component type: which builds hold it, who receives it, and whether it is input. Next
        /// come serializers for the types that are actually sent. Last comes the pairing of the
        /// input component with its buffer.
        /// </summary>
        public void OnCreate(ref global::Unity.Entities.SystemState state)
        {
            // The builder lives in Temp memory and is disposed by the using when OnCreate returns.
            // It is needed only to build the query once.
            using var collectionQueryBuilder = new global::Unity.Entities.EntityQueryBuilder(global::Unity.Collections.Allocator.Temp);
            // ReadWrite access is required because every Add call below writes into the singleton.
            collectionQueryBuilder.WithAllRW<global::Unity.NetCode.GhostComponentSerializerCollectionData>();
            // The query is disposed when OnCreate returns. So collectionDataRW and collectionData
            // must not be kept in a field for later use.
            using var collectionQuery = state.EntityManager.CreateEntityQuery(collectionQueryBuilder);
            // GetSingletonRW needs exactly one matching entity and throws when there are none or
            // several. So this system cannot be created in a world that lacks the collection
            // singleton.
            var collectionDataRW = collectionQuery.GetSingletonRW<global::Unity.NetCode.GhostComponentSerializerCollectionData>();
            // This must stay a ref and not a copy. The collection data is a struct, and every Add
            // call below has to change the stored singleton. Writing `var collectionData =
            // ...ValueRW` would copy it, and every registration would be lost when OnCreate
            // returns.
            ref var collectionData = ref collectionDataRW.ValueRW;
            // NetworkPlayerInput gets a strategy entry flagged IsInputComponent but no serializer
            // of its own. Its data is serialized through InputBufferData<NetworkPlayerInput>,
            // which is registered next.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_NetworkPlayerInput =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Hash ties this entry to the serializer variant with the same hash, as in
                    // every entry. Change it only together with that serializer, never by itself.
                    // SelfIndex and SerializerIndex are -1 in every entry, and this file never
                    // assigns them.
                    DisplayName = "EVTATOR.NetworkPlayerInput",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.NetworkPlayerInput>(),
                    Hash = 18329454686373043396ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 1,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Each AddSerializationStrategy call takes its entry by ref. The local variables exist
            // only so there is something to pass.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_NetworkPlayerInput);
            // The buffer is the form in which NetworkPlayerInput is sent, and it is the only one
            // of the pair given a serializer (see the first AddSerializer call).
            // HasDontSupportPrefabOverridesAttribute is 1 only on this entry. So prefab authoring
            // cannot change the buffer's prefab type or send settings, while the plain
            // NetworkPlayerInput entry above leaves overrides open.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_Unity_NetCode_InputBufferData_EVTATOR_NetworkPlayerInput_ =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // The label is a plain string that spells out the closed generic type given to
                    // Component. Renaming NetworkPlayerInput does not update it, so it has to be
                    // edited by hand together with Component, the buffer's AddSerializer call and
                    // the AddInputComponent call at the end.
                    DisplayName = "Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::Unity.NetCode.InputBufferData<global::EVTATOR.NetworkPlayerInput>>(),
                    Hash = 15264548151606062908ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 1,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 1,
                };
            // Of the input pair, this is the entry that the serializer and the AddInputComponent
            // call at the end rely on.
            collectionData.AddSerializationStrategy(ref curStrategy_Unity_NetCode_InputBufferData_EVTATOR_NetworkPlayerInput_);
            // From here through PreferredTarget, every entry uses PrefabType Server and
            // SendTypeOptimization DontSend. The component is present only on server ghost
            // instances and is never sent. None of these types gets an AddSerializer call below.
            // On clients the component is not on the ghost, so client queries that require it
            // match nothing.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorAnchor =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // AiActorAnchor opens a run of fourteen Ai entries, AiActorAnchor through
                    // AiTimingConfig, in alphabetical order of type name. Across that run, every
                    // field other than DisplayName, Component and Hash holds the same value.
                    DisplayName = "EVTATOR.AiActorAnchor",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorAnchor>(),
                    Hash = 6908875358576035966ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // This is the third strategy added. It is also the first of 22 entries in this method
            // that pair PrefabType Server with DontSend, and none of those 22 appears among the
            // AddSerializer calls.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorAnchor);
            // Each entry has its own local, named after its type, and all of them live in the one
            // OnCreate scope. A block copied for a new type must therefore get a new local name,
            // or the method will not compile.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorCharacter =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // The label repeats the Component type's name without the global prefix.
                    // Nothing in this method checks that the two agree, so a rename has to touch
                    // both.
                    DisplayName = "EVTATOR.AiActorCharacter",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorCharacter>(),
                    Hash = 856350989236987006ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // The local goes in by ref and is never read again after this call. The next block
            // declares a fresh local rather than reusing this one.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorCharacter);
            // This block shows how to add another server-only type: set PrefabType Server and
            // SendTypeOptimization DontSend, and add no AddSerializer call for it. The serializer
            // calls cover sent entries only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // IsDefaultSerializer is 1 here even though no serializer is registered for
                    // this type. The flag alone therefore does not mean a serializer exists;
                    // SendTypeOptimization and the AddSerializer calls settle that.
                    DisplayName = "EVTATOR.AiActorConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorConfig>(),
                    Hash = 5473059058870823964ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifth strategy added. Every AddSerializationStrategy call runs while collectionQuery
            // is still alive, because the using declaration disposes it only when OnCreate
            // returns. Moving any of these calls into OnUpdate would require a fresh singleton
            // lookup there.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorConfig);
            // AiActorEngagementRange is the sixth entry. Client instances of the ghost lack it, so
            // client-side code cannot rely on it. EffectiveWeaponRange, further down, is a
            // separate type that is sent.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorEngagementRange =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // In every entry except the last, the label and the Component's generic
                    // argument name the same type. The last entry, for PhysicsVelocity, uses free
                    // text instead.
                    DisplayName = "EVTATOR.AiActorEngagementRange",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorEngagementRange>(),
                    Hash = 17320401745881727676ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixth strategy added. Because it is server-only it has no serializer, so from here
            // the strategy count runs ahead of the serializer count.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorEngagementRange);
            // AiActorIntent and AiIntent, three entries later, are two distinct types, each with
            // its own entry and Hash. Registering one does not cover the other.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorIntent =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // IsInputComponent and IsInputBuffer are 0 here, as on every entry after the
                    // first two, so none of the Ai types is flagged as input.
                    DisplayName = "EVTATOR.AiActorIntent",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorIntent>(),
                    Hash = 3034890677716987484ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventh strategy added. From here through PreferredTarget, fourteen more strategies
            // are added while the serializer set stays empty.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorIntent);
            // Clients do not get AiActorRuntimeState. To send it, changing PrefabType to All and
            // SendTypeOptimization to AllClients is not enough. A serializer for it must also be
            // added among the AddSerializer calls, at the point that matches this entry's place in
            // the strategy order.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiActorRuntimeState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // IsTestVariant is 0 on all 81 entries in this method.
                    DisplayName = "EVTATOR.AiActorRuntimeState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiActorRuntimeState>(),
                    Hash = 1378824599357790258ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Eighth strategy added, the sixth of the fourteen Ai entries.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiActorRuntimeState);
            // Nothing here ties AiBehaviorReference to the other Ai types, since each entry stands
            // alone. Dropping this type takes only the removal of its declaration and its
            // AddSerializationStrategy call.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiBehaviorReference =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Every entry sets all thirteen initializer fields explicitly. A field left
                    // out of an object initializer would take its default value, for example 0
                    // instead of -1 for SelfIndex.
                    DisplayName = "EVTATOR.AiBehaviorReference",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiBehaviorReference>(),
                    Hash = 17768229079748248412ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Ninth strategy added. Server-only entries can be reordered among themselves without
            // touching the serializer calls, since none of them has one.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiBehaviorReference);
            // AiIntent, the tenth entry, is a separate type from AiActorIntent above. Both are
            // server-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiIntent =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Only DisplayName, Component and Hash differ from the AiActorIntent entry.
                    // The other ten fields match it exactly.
                    DisplayName = "EVTATOR.AiIntent",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiIntent>(),
                    Hash = 10641862659939912554ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Tenth strategy added. By this point eight server-only entries have been registered
            // in a row.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiIntent);
            // The name mentions prediction, but the type is Server and DontSend, so predicted
            // clients do not get it either. Client-side prediction code cannot read it from the
            // ghost.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiPredictionConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // DontSend also covers predicted clients. The setting that reaches predicted
                    // clients alone is OnlyPredictedClients, which WeaponCooldown uses later.
                    DisplayName = "EVTATOR.AiPredictionConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiPredictionConfig>(),
                    Hash = 7734649048868258172ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Eleventh strategy added. Server systems see this component on ghost instances, while
            // client instances do not carry it.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiPredictionConfig);
            // AiRuntimeState is the twelfth entry. Like AiActorRuntimeState, it stays off every
            // client instance, and the two runtime-state types are registered separately.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiRuntimeState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Pairing PrefabType Server with DontSend is consistent: a component absent
                    // from client instances has no client-side copy for sent data to land in.
                    DisplayName = "EVTATOR.AiRuntimeState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiRuntimeState>(),
                    Hash = 5582988872304817924ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twelfth strategy added. If this call were removed while the type stayed on a ghost
            // prefab, that type would have no strategy from this system.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiRuntimeState);
            // AiRuntimeTiming and AiTimingConfig, three entries later, are separate types, and
            // both are server-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiRuntimeTiming =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.AiRuntimeTiming",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiRuntimeTiming>(),
                    Hash = 9148467250625706986ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirteenth strategy added. The serializer set is still empty here, because every
            // AddSerializer call comes after the last strategy.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiRuntimeTiming);
            // No field of the entry describes a type's size or layout. So whether a type carries
            // data or not, its block has the same thirteen fields.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiShipTag =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.AiShipTag",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiShipTag>(),
                    Hash = 6733719218200315666ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fourteenth strategy added. Two Ai entries remain, AiTargetingConfig and
            // AiTimingConfig.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiShipTag);
            // Like the other Ai configuration types, AiTargetingConfig is kept off clients.
            // PreferredTarget, later, is also server-only, so neither type reaches a client.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiTargetingConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.AiTargetingConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiTargetingConfig>(),
                    Hash = 10387800173426807012ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifteenth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiTargetingConfig);
            // AiTimingConfig is the last of the fourteen Ai entries and the sixteenth overall.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AiTimingConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.AiTimingConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AiTimingConfig>(),
                    Hash = 18011601428202805678ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixteenth strategy added. The server-only run continues through the weapon-control
            // entries and PreferredTarget.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AiTimingConfig);
            // AutomaticWeaponControl, AutomaticWeaponHost, ManualWeaponControl and
            // PlayerWeaponControl are all server-only. WeaponCooldown, WeaponFireInterval and most
            // other Weapon* entries further down are replicated. Client code therefore cannot
            // learn from these four components how a weapon is controlled.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AutomaticWeaponControl =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Seventeenth strategy. Like the Ai entries, the weapon-control entries have
                    // no AddSerializer call.
                    DisplayName = "EVTATOR.AutomaticWeaponControl",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AutomaticWeaponControl>(),
                    Hash = 9194658383384685778ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventeenth strategy added. PlayerFireControlMode, further down, is a separate type
            // that does go to all clients.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AutomaticWeaponControl);
            // AutomaticWeaponHost, the eighteenth entry, is server-only. WeaponOwner, which is
            // sent, is a separate type with its own entry.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_AutomaticWeaponHost =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.AutomaticWeaponHost",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.AutomaticWeaponHost>(),
                    Hash = 2154669534497940572ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Eighteenth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_AutomaticWeaponHost);
            // ManualProjectileState, later, is sent to all clients while this entry is not. The
            // two types are registered independently.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ManualWeaponControl =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ManualWeaponControl",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ManualWeaponControl>(),
                    Hash = 7723907160751838204ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Nineteenth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ManualWeaponControl);
            // The name points at a player, but the entry is server-only. PrefabType Server leaves
            // it off every client instance, including a predicted one that the player's own client
            // runs.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerWeaponControl =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerWeaponControl",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerWeaponControl>(),
                    Hash = 5615516175125090430ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twentieth strategy added. One server-only entry, PreferredTarget, remains before the
            // entries switch to sent types.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerWeaponControl);
            // PreferredTarget ends the server-only run. The next entry switches back to All and
            // AllClients.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PreferredTarget =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Twenty-first strategy, and the last of 19 consecutive server-only entries
                    // that began with AiActorAnchor.
                    DisplayName = "EVTATOR.PreferredTarget",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PreferredTarget>(),
                    Hash = 9591672798493304106ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-first strategy added. Only three more server-only entries come in the rest of
            // the method: DebrisLifetime, WeaponInputSource and ResourcePickupTarget.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PreferredTarget);
            // From here the entries use PrefabType All and SendTypeOptimization AllClients, so the
            // component exists on every build and goes to predicted and interpolated clients
            // alike. SendForChildEntities is 0 here, so only the ghost's root entity sends it by
            // default.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ActorOwner =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Twenty-second strategy, and the first sent one after the input pair. Its
                    // serializer is the second AddSerializer call, right after the input buffer's.
                    DisplayName = "EVTATOR.ActorOwner",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ActorOwner>(),
                    Hash = 9358187202822235502ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Worked offset: ActorOwner is strategy 22 and serializer 2. The 20 unsent entries
            // before it (the bare NetworkPlayerInput plus 19 server-only ones) have no serializer,
            // so 22 - 20 = 2.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ActorOwner);
            // ActorResources is the twenty-third strategy and serializer 3. It is sent from the
            // root entity only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ActorResources =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ActorResources",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ActorResources>(),
                    Hash = 3222861215636405614ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-third strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ActorResources);
            // ShipViewSize, the 24th entry, is serializer 4. It is sent to all clients from the
            // root only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ShipViewSize =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // PrefabType All keeps this component on the server and on both predicted and
                    // interpolated client instances.
                    DisplayName = "EVTATOR.ShipViewSize",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ShipViewSize>(),
                    Hash = 1245529414457161982ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ShipViewSize);
            // CollisionMass and CollisionRadius are both sent to all clients from the root only. A
            // CollisionMass or CollisionRadius placed on a child entity is not sent by default.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_CollisionMass =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.CollisionMass",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.CollisionMass>(),
                    Hash = 3037857311971367134ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-fifth strategy added, matching serializer 5.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_CollisionMass);
            // CollisionRadius is the twenty-sixth strategy. ProjectileCollisionRadiusConfig,
            // later, is a separate type that, unlike this one, is also sent from child entities.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_CollisionRadius =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.CollisionRadius",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.CollisionRadius>(),
                    Hash = 6268859838867055774ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-sixth strategy added, matching serializer 6.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_CollisionRadius);
            // ContinuousLaserState has SendForChildEntities 1, so it is also sent when it sits on
            // a child entity of a ghost. The entries with 1 are this one and EffectiveWeaponRange,
            // plus the four Projectile*Config and ProjectileLaunchSpeed entries and RotationSpeed.
            // They also include WeaponCooldown, WeaponFireInterval, WeaponImpulseConfig,
            // WeaponMuzzleOffset, WeaponRelativeRotation, WeaponShotSequence and WeaponShotSpread,
            // and finally ReplicatedAimTarget and ReplicatedWeaponDirection. Any other sent
            // component placed on a child entity is not sent by default.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ContinuousLaserState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Twenty-seventh strategy, and the first of 16 entries with
                    // SendForChildEntities 1. Its serializer is the seventh AddSerializer call.
                    DisplayName = "EVTATOR.ContinuousLaserState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ContinuousLaserState>(),
                    Hash = 11510084415632458692ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-seventh strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ContinuousLaserState);
            // DebrisHitState is the twenty-eighth strategy and serializer 8. It is sent from the
            // root only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_DebrisHitState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.DebrisHitState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.DebrisHitState>(),
                    Hash = 9798878913940256348ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_DebrisHitState);
            // DebrisLifetime breaks the pattern of the debris entries around it. It is Server and
            // DontSend with no serializer, while DebrisHitState, DebrisLinearDeceleration and
            // DebrisVisual go to all clients. Clients never receive a DebrisLifetime value, so
            // nothing client-side can read one from a ghost.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_DebrisLifetime =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Twenty-ninth strategy. Because it is server-only, every later serializer
                    // sits one more place behind its strategy position.
                    DisplayName = "EVTATOR.DebrisLifetime",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.DebrisLifetime>(),
                    Hash = 8913810267203808562ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Twenty-ninth strategy added. DebrisLinearDeceleration, next, is strategy 30 but
            // serializer 9, because 21 unsent entries now come before it: 30 - 21 = 9.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_DebrisLifetime);
            // DebrisLinearDeceleration is sent to all clients from the root entity only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_DebrisLinearDeceleration =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.DebrisLinearDeceleration",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.DebrisLinearDeceleration>(),
                    Hash = 2830937893343408956ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirtieth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_DebrisLinearDeceleration);
            // DebrisVisual, the 31st entry, has the same settings as DebrisHitState and is
            // serializer 10.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_DebrisVisual =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.DebrisVisual",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.DebrisVisual>(),
                    Hash = 11454041980986409980ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-first strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_DebrisVisual);
            // EffectiveWeaponRange is sent from child entities as well as roots. The Health and
            // LastDamage* entries that follow are root-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_EffectiveWeaponRange =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Thirty-second strategy and serializer 11. It is the second entry with
                    // SendForChildEntities 1.
                    DisplayName = "EVTATOR.EffectiveWeaponRange",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.EffectiveWeaponRange>(),
                    Hash = 14799080516036931890ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-second strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_EffectiveWeaponRange);
            // Worked offset: Health is strategy 33 and serializer 12. The 21 unsent entries before
            // it (NetworkPlayerInput, the 19-entry server-only run and DebrisLifetime) are
            // skipped, so 33 - 21 = 12.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_Health =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Health is root-only, so its value reaches clients only when it sits on the
                    // ghost's root entity.
                    DisplayName = "EVTATOR.Health",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.Health>(),
                    Hash = 2501583161449893354ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-third strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_Health);
            // InteractionCategoryId is the 34th strategy and serializer 13. It is sent to all
            // clients from the root.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_InteractionCategoryId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.InteractionCategoryId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.InteractionCategoryId>(),
                    Hash = 708090239773210940ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_InteractionCategoryId);
            // The three LastDamage entries, strategies 35 to 37, have identical settings: All,
            // AllClients, root-only and default serializer.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_LastDamageHitPosition =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.LastDamageHitPosition",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.LastDamageHitPosition>(),
                    Hash = 5668812076337716996ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-fifth strategy added, matching serializer 14.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_LastDamageHitPosition);
            // LastDamageTeamId and TeamId, near the end, are separate types with separate entries.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_LastDamageTeamId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.LastDamageTeamId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.LastDamageTeamId>(),
                    Hash = 6201916340150809980ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-sixth strategy added, matching serializer 15.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_LastDamageTeamId);
            // LastDamageWeaponDefinitionId is the 37th strategy, the last of the LastDamage group,
            // and serializer 16.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_LastDamageWeaponDefinitionId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.LastDamageWeaponDefinitionId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.LastDamageWeaponDefinitionId>(),
                    Hash = 195749523911492356ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-seventh strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_LastDamageWeaponDefinitionId);
            // ManualProjectileState is the 38th strategy and serializer 17, and it is root-only.
            // It is sent even though ManualWeaponControl, earlier, is not.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ManualProjectileState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ManualProjectileState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ManualProjectileState>(),
                    Hash = 4811491783600850962ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ManualProjectileState);
            // ProjectileCollisionRadiusConfig and ProjectileDamageConfig, next, are sent from
            // child entities as well as roots. ProjectileImpactImpulse, after them, is root-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileCollisionRadiusConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Thirty-ninth strategy and serializer 18.
                    DisplayName = "EVTATOR.ProjectileCollisionRadiusConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileCollisionRadiusConfig>(),
                    Hash = 693329864691776412ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Thirty-ninth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileCollisionRadiusConfig);
            // ProjectileDamageConfig is the fortieth strategy and serializer 19. It is also sent
            // from child entities.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileDamageConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileDamageConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileDamageConfig>(),
                    Hash = 9037840540794376714ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fortieth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileDamageConfig);
            // ProjectileImpactImpulse is the 41st strategy and serializer 20. WeaponImpulseConfig,
            // later, is a separate type that, unlike this one, is also sent from child entities.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileImpactImpulse =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileImpactImpulse",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileImpactImpulse>(),
                    Hash = 9351428988296739354ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-first strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileImpactImpulse);
            // ProjectileLaunchSpeed is sent from child entities too. ProjectileVelocity and the
            // ProjectileSource* entries are root-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileLaunchSpeed =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Forty-second strategy and serializer 21.
                    DisplayName = "EVTATOR.ProjectileLaunchSpeed",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileLaunchSpeed>(),
                    Hash = 1147547686082967100ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-second strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileLaunchSpeed);
            // ProjectileLifetime is sent to every client but only from the root entity.
            // ProjectileLifetimeConfig, next, is also sent from child entities.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileLifetime =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Forty-third strategy and serializer 22.
                    DisplayName = "EVTATOR.ProjectileLifetime",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileLifetime>(),
                    Hash = 13136805140523962350ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-third strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileLifetime);
            // ProjectileLifetimeConfig is the 44th strategy and serializer 23.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileLifetimeConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileLifetimeConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileLifetimeConfig>(),
                    Hash = 2526984821890579946ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileLifetimeConfig);
            // ProjectileSourceOwner and ProjectileSourceWeapon, the 45th and 46th entries, are
            // root-only and sent to all clients, as serializers 24 and 25.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileSourceOwner =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileSourceOwner",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileSourceOwner>(),
                    Hash = 18014218397072293724ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-fifth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileSourceOwner);
            // ProjectileSourceWeapon matches serializer 25. WeaponOwner, later, is a separate sent
            // type.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileSourceWeapon =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileSourceWeapon",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileSourceWeapon>(),
                    Hash = 932981864128485342ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-sixth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileSourceWeapon);
            // ProjectileVelocity, the 47th entry, is a EVTATOR type separate from Unity Physics'
            // PhysicsVelocity. The variant for PhysicsVelocity is registered as the last strategy.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ProjectileVelocity =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ProjectileVelocity",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ProjectileVelocity>(),
                    Hash = 225457925742665470ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-seventh strategy added, matching serializer 26.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ProjectileVelocity);
            // RotationSpeed is sent from child entities too. ShipTerminalState, next, is
            // root-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_RotationSpeed =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Forty-eighth strategy and serializer 27.
                    DisplayName = "EVTATOR.RotationSpeed",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.RotationSpeed>(),
                    Hash = 1804423931413509780ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_RotationSpeed);
            // ShipTerminalState is the 49th strategy and serializer 28.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ShipTerminalState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ShipTerminalState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ShipTerminalState>(),
                    Hash = 16698938920681259356ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Forty-ninth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ShipTerminalState);
            // AllPredicted keeps WeaponCooldown only on the server and on predicted client ghosts;
            // interpolated ghosts do not carry it at all. OnlyPredictedClients sends it only to
            // clients that predict this ghost. The two settings go as a pair. If PrefabType were
            // widened to All while the send setting stayed, interpolated clients would hold the
            // component but never receive updates for it. SendForChildEntities is 1, so it is also
            // sent from child entities.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponCooldown =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fiftieth strategy and serializer 29, and the first of the three AllPredicted
                    // entries.
                    DisplayName = "EVTATOR.WeaponCooldown",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponCooldown>(),
                    Hash = 1596494694841432924ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.AllPredicted,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.OnlyPredictedClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fiftieth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponCooldown);
            // Unlike WeaponCooldown just above, WeaponFireInterval is All and AllClients, so
            // interpolated clients carry and receive it as well.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponFireInterval =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.WeaponFireInterval",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponFireInterval>(),
                    Hash = 14063384112696550356ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-first strategy added, matching serializer 30.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponFireInterval);
            // WeaponImpulseConfig is the 52nd strategy and serializer 31.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponImpulseConfig =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.WeaponImpulseConfig",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponImpulseConfig>(),
                    Hash = 10315549167406733652ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-second strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponImpulseConfig);
            // WeaponInputSource is server-only even though it sits among replicated Weapon*
            // entries. It has no serializer, and clients' weapon ghosts do not carry it.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponInputSource =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fifty-third strategy, and the 21st of the 22 server-only entries.
                    DisplayName = "EVTATOR.WeaponInputSource",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponInputSource>(),
                    Hash = 16643108937037751068ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-third strategy added. WeaponMountOffset, next, is strategy 54 but serializer
            // 32, since 22 unsent entries now come before it: 54 - 22 = 32.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponInputSource);
            // WeaponMountOffset is sent to all clients but only from the root entity
            // (SendForChildEntities 0). WeaponMuzzleOffset, next, is also sent from child
            // entities. Moving a mount offset onto a child entity would stop it reaching clients.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponMountOffset =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fifty-fourth strategy and serializer 32.
                    DisplayName = "EVTATOR.WeaponMountOffset",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponMountOffset>(),
                    Hash = 17330857944337432750ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponMountOffset);
            // WeaponMuzzleOffset is the 55th strategy and serializer 33.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponMuzzleOffset =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.WeaponMuzzleOffset",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponMuzzleOffset>(),
                    Hash = 14816276076332966126ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-fifth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponMuzzleOffset);
            // WeaponOwner is also root-only, unlike most of the weapon entries around it. A
            // WeaponOwner on a child entity is not sent by default.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponOwner =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fifty-sixth strategy and serializer 34.
                    DisplayName = "EVTATOR.WeaponOwner",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponOwner>(),
                    Hash = 4447793189484100356ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-sixth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponOwner);
            // WeaponRelativeRotation uses the same predicted-only pairing as WeaponCooldown, and
            // it is also sent from child entities. An interpolated client has no
            // WeaponRelativeRotation on the ghost, so client code that reads it only matches
            // predicted ghosts.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponRelativeRotation =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fifty-seventh strategy and serializer 35.
                    DisplayName = "EVTATOR.WeaponRelativeRotation",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponRelativeRotation>(),
                    Hash = 6921846579935538542ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.AllPredicted,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.OnlyPredictedClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-seventh strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponRelativeRotation);
            // WeaponShotSequence is the third predicted-only entry, with AllPredicted and
            // OnlyPredictedClients and child entities included. Like the other two, it is absent
            // on interpolated ghosts.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponShotSequence =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Fifty-eighth strategy and serializer 36.
                    DisplayName = "EVTATOR.WeaponShotSequence",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponShotSequence>(),
                    Hash = 13466620971891889092ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.AllPredicted,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.OnlyPredictedClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponShotSequence);
            // WeaponShotSpread, the 59th entry, goes back to All and AllClients. It is the last
            // weapon entry and the last one sent from child entities before ReplicatedAimTarget.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WeaponShotSpread =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.WeaponShotSpread",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WeaponShotSpread>(),
                    Hash = 4671200557905607876ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Fifty-ninth strategy added. Worked offset: it matches serializer 37, since 22 unsent
            // entries precede it: 59 - 22 = 37.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WeaponShotSpread);
            // GameplayDefinitionId is the 60th strategy and serializer 38.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_GameplayDefinitionId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.GameplayDefinitionId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.GameplayDefinitionId>(),
                    Hash = 8857711207914206494ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixtieth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_GameplayDefinitionId);
            // GameplaySuppressed is sent to all clients from the root entity only, like
            // GameplayDefinitionId just above.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_GameplaySuppressed =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Sixty-first strategy and serializer 39.
                    DisplayName = "EVTATOR.GameplaySuppressed",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.GameplaySuppressed>(),
                    Hash = 17459438506928465118ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-first strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_GameplaySuppressed);
            // ShipThrustState is the 62nd strategy and serializer 40. It is sent to all clients
            // from the root only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ShipThrustState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ShipThrustState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ShipThrustState>(),
                    Hash = 18404328425242698268ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-second strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ShipThrustState);
            // WarpEntryState is the 63rd strategy and serializer 41.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_WarpEntryState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.WarpEntryState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.WarpEntryState>(),
                    Hash = 3275642101607920284ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-third strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_WarpEntryState);
            // PlayerLevelState is the 64th strategy and serializer 42. PlayerLevelState and
            // PlayerUpgradeRank have identical settings.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerLevelState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerLevelState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerLevelState>(),
                    Hash = 16994930490684339630ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerLevelState);
            // PlayerUpgradeRank is the 65th strategy and serializer 43.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerUpgradeRank =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerUpgradeRank",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerUpgradeRank>(),
                    Hash = 8093350019500735956ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-fifth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerUpgradeRank);
            // ResourcePickup is the 66th strategy and serializer 44, and it is the last sent entry
            // before the final server-only one.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ResourcePickup =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ResourcePickup",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ResourcePickup>(),
                    Hash = 8296273141676735262ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-sixth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ResourcePickup);
            // ResourcePickupTarget is server-only and has no serializer. ResourcePickup, just
            // above, is sent to all clients. A client sees the pickup but never this component.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ResourcePickupTarget =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Sixty-seventh strategy, and the 22nd and last server-only entry. From here
                    // on, every sent entry's strategy position is 23 more than its serializer
                    // position.
                    DisplayName = "EVTATOR.ResourcePickupTarget",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ResourcePickupTarget>(),
                    Hash = 8056232535521591900ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.Server,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.DontSend,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-seventh strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ResourcePickupTarget);
            // Worked offset: BaseDefenseZone is strategy 68 and serializer 45, because all 22
            // server-only entries and the bare NetworkPlayerInput are skipped: 68 - 23 = 45.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_BaseDefenseZone =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.BaseDefenseZone",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.BaseDefenseZone>(),
                    Hash = 1734136144673719164ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_BaseDefenseZone);
            // BaseSafeZone is the 69th strategy and serializer 46, with the same settings as
            // BaseDefenseZone.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_BaseSafeZone =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.BaseSafeZone",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.BaseSafeZone>(),
                    Hash = 17611911567495637630ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Sixty-ninth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_BaseSafeZone);
            // PlayerDeathEventState is sent to all clients and from the root only. Clients get it
            // as replicated state, not through any separate channel registered here.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerDeathEventState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Seventieth strategy and serializer 47.
                    DisplayName = "EVTATOR.PlayerDeathEventState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerDeathEventState>(),
                    Hash = 5130815712663405578ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventieth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerDeathEventState);
            // PlayerFireControlMode is the 71st strategy and serializer 48. It is sent to all
            // clients, while the weapon-control entries earlier are server-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerFireControlMode =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerFireControlMode",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerFireControlMode>(),
                    Hash = 8487903298734592860ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-first strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerFireControlMode);
            // PlayerName is the 72nd strategy and serializer 49.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerName =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerName",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerName>(),
                    Hash = 13724466934039618074ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-second strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerName);
            // PlayerSessionId, PlayerSessionShip and PlayerSessionState are all sent to every
            // client, root-only, with default serializers.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerSessionId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Seventy-third strategy and serializer 50.
                    DisplayName = "EVTATOR.PlayerSessionId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerSessionId>(),
                    Hash = 8684399684547728594ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-third strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerSessionId);
            // PlayerSessionShip is the 74th strategy and serializer 51.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerSessionShip =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerSessionShip",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerSessionShip>(),
                    Hash = 2124103450895697564ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-fourth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerSessionShip);
            // PlayerSessionState is the 75th strategy and serializer 52.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_PlayerSessionState =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.PlayerSessionState",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.PlayerSessionState>(),
                    Hash = 2243547623018750766ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-fifth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_PlayerSessionState);
            // ReplicatedAimTarget and ReplicatedWeaponDirection, next, are both sent from child
            // entities as well as roots. They are the only entries after the weapon range to do
            // so.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ReplicatedAimTarget =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Seventy-sixth strategy and serializer 53.
                    DisplayName = "EVTATOR.ReplicatedAimTarget",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ReplicatedAimTarget>(),
                    Hash = 12056668774269315996ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-sixth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ReplicatedAimTarget);
            // ReplicatedWeaponDirection is the 77th strategy and serializer 54, and the sixteenth
            // and last entry with SendForChildEntities 1.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_ReplicatedWeaponDirection =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.ReplicatedWeaponDirection",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ReplicatedWeaponDirection>(),
                    Hash = 9722892512221502702ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 1,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-seventh strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_ReplicatedWeaponDirection);
            // TeamId, TeamScore and TeamMarkerRadiusOffset are all sent to every client,
            // root-only.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_TeamId =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // Seventy-eighth strategy and serializer 55.
                    DisplayName = "EVTATOR.TeamId",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.TeamId>(),
                    Hash = 13467852258910598162ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-eighth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_TeamId);
            // TeamScore is the 79th strategy and serializer 56.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_TeamScore =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.TeamScore",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.TeamScore>(),
                    Hash = 131872410326355988ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Seventy-ninth strategy added.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_TeamScore);
            // TeamMarkerRadiusOffset is the 80th strategy and serializer 57, and the last EVTATOR
            // type registered.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_EVTATOR_TeamMarkerRadiusOffset =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    DisplayName = "EVTATOR.TeamMarkerRadiusOffset",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.TeamMarkerRadiusOffset>(),
                    Hash = 7290544554787357406ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 1,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // Eightieth strategy added. Only the PhysicsVelocity variant remains.
            collectionData.AddSerializationStrategy(ref curStrategy_EVTATOR_TeamMarkerRadiusOffset);
            // This entry is an alternative serializer for Unity Physics' own PhysicsVelocity, not
            // for a EVTATOR type. IsDefaultSerializer is 0, the only entry here with that value,
            // so NetCode will not choose it by itself. A ghost uses it only when this variant is
            // selected for PhysicsVelocity, for example by a default-variant system or a prefab
            // override. Without such a selection this registration changes nothing on the wire.
            global::Unity.NetCode.ComponentTypeSerializationStrategy curStrategy_Gameplay_physics_velocity =
                new global::Unity.NetCode.ComponentTypeSerializationStrategy
                {
                    // This is the only label here that is free text rather than the Component
                    // type's name, so a search for PhysicsVelocity will not find the entry by its
                    // label.
                    DisplayName = "Gameplay physics velocity",
                    Component = global::Unity.Entities.ComponentType.ReadWrite<global::Unity.Physics.PhysicsVelocity>(),
                    Hash = 16584109578450879870ul,
                    SelfIndex = -1,
                    SerializerIndex = -1,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendTypeOptimization = global::Unity.NetCode.GhostSendType.AllClients,
                    SendForChildEntities = 0,
                    IsDefaultSerializer = 0,
                    IsInputComponent = 0,
                    IsInputBuffer = 0,
                    IsTestVariant = 0,
                    HasDontSupportPrefabOverridesAttribute = 0,
                };
            // The 81st and last strategy is added, so all strategies are in place before any
            // serializer is added.
            collectionData.AddSerializationStrategy(ref curStrategy_Gameplay_physics_velocity);
            // Serializers are added in the same order as the strategy entries above. Two kinds are
            // skipped: every DontSend entry and the bare NetworkPlayerInput, which travels through
            // its buffer. There are 58 here, one for each strategy that is actually sent. A new
            // replicated component needs both a strategy entry and a line here. A server-only
            // component needs only the strategy entry.
            collectionData.AddSerializer(PridaLor.PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer.GetState(ref state));
            // Serializer 2, for ActorOwner. GetState receives this system's SystemState by ref,
            // and its result goes straight into AddSerializer. The struct has no fields, so no
            // serializer state is kept in the system itself.
            collectionData.AddSerializer(PridaLor.PridaLor_ActorOwnerGhostComponentSerializer.GetState(ref state));
            // Serializer 3, for ActorResources.
            collectionData.AddSerializer(PridaLor.PridaLor_ActorResourcesGhostComponentSerializer.GetState(ref state));
            // Serializer 4, for ShipViewSize.
            collectionData.AddSerializer(PridaLor.PridaLor_ShipViewSizeGhostComponentSerializer.GetState(ref state));
            // Serializer 5, for CollisionMass.
            collectionData.AddSerializer(PridaLor.PridaLor_CollisionMassGhostComponentSerializer.GetState(ref state));
            // Serializer 6, for CollisionRadius.
            collectionData.AddSerializer(PridaLor.PridaLor_CollisionRadiusGhostComponentSerializer.GetState(ref state));
            // Serializer 7, for ContinuousLaserState, the first sent type whose strategy allows
            // sending from child entities.
            collectionData.AddSerializer(PridaLor.PridaLor_ContinuousLaserStateGhostComponentSerializer.GetState(ref state));
            // Serializer 8, for DebrisHitState.
            collectionData.AddSerializer(PridaLor.PridaLor_DebrisHitStateGhostComponentSerializer.GetState(ref state));
            // Serializer 9, for DebrisLinearDeceleration. DebrisLifetime has no serializer between
            // this call and the previous one.
            collectionData.AddSerializer(PridaLor.PridaLor_DebrisLinearDecelerationGhostComponentSerializer.GetState(ref state));
            // Serializer 10, for DebrisVisual.
            collectionData.AddSerializer(PridaLor.PridaLor_DebrisVisualGhostComponentSerializer.GetState(ref state));
            // Serializer 11, for EffectiveWeaponRange.
            collectionData.AddSerializer(PridaLor.PridaLor_EffectiveWeaponRangeGhostComponentSerializer.GetState(ref state));
            // Serializer 12, for Health (strategy 33).
            collectionData.AddSerializer(PridaLor.PridaLor_HealthGhostComponentSerializer.GetState(ref state));
            // Serializer 13, for InteractionCategoryId.
            collectionData.AddSerializer(PridaLor.PridaLor_InteractionCategoryIdGhostComponentSerializer.GetState(ref state));
            // Serializer 14, for LastDamageHitPosition.
            collectionData.AddSerializer(PridaLor.PridaLor_LastDamageHitPositionGhostComponentSerializer.GetState(ref state));
            // Serializer 15, for LastDamageTeamId.
            collectionData.AddSerializer(PridaLor.PridaLor_LastDamageTeamIdGhostComponentSerializer.GetState(ref state));
            // Serializer 16, for LastDamageWeaponDefinitionId.
            collectionData.AddSerializer(PridaLor.PridaLor_LastDamageWeaponDefinitionIdGhostComponentSerializer.GetState(ref state));
            // Serializer 17, for ManualProjectileState.
            collectionData.AddSerializer(PridaLor.PridaLor_ManualProjectileStateGhostComponentSerializer.GetState(ref state));
            // Serializer 18, for ProjectileCollisionRadiusConfig.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileCollisionRadiusConfigGhostComponentSerializer.GetState(ref state));
            // Serializer 19, for ProjectileDamageConfig.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileDamageConfigGhostComponentSerializer.GetState(ref state));
            // Serializer 20, for ProjectileImpactImpulse.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileImpactImpulseGhostComponentSerializer.GetState(ref state));
            // Serializer 21, for ProjectileLaunchSpeed.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileLaunchSpeedGhostComponentSerializer.GetState(ref state));
            // Serializer 22, for ProjectileLifetime.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileLifetimeGhostComponentSerializer.GetState(ref state));
            // Serializer 23, for ProjectileLifetimeConfig.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileLifetimeConfigGhostComponentSerializer.GetState(ref state));
            // Serializer 24, for ProjectileSourceOwner.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileSourceOwnerGhostComponentSerializer.GetState(ref state));
            // Serializer 25, for ProjectileSourceWeapon.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileSourceWeaponGhostComponentSerializer.GetState(ref state));
            // Serializer 26, for ProjectileVelocity. This is not the PhysicsVelocity variant,
            // which is added last.
            collectionData.AddSerializer(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.GetState(ref state));
            // Serializer 27, for RotationSpeed.
            collectionData.AddSerializer(PridaLor.PridaLor_RotationSpeedGhostComponentSerializer.GetState(ref state));
            // Serializer 28, for ShipTerminalState.
            collectionData.AddSerializer(PridaLor.PridaLor_ShipTerminalStateGhostComponentSerializer.GetState(ref state));
            // Serializer 29, for WeaponCooldown. Its strategy sends only to predicted clients, so
            // interpolated clients receive nothing from it.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponCooldownGhostComponentSerializer.GetState(ref state));
            // Serializer 30, for WeaponFireInterval.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponFireIntervalGhostComponentSerializer.GetState(ref state));
            // Serializer 31, for WeaponImpulseConfig.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponImpulseConfigGhostComponentSerializer.GetState(ref state));
            // Serializer 32, for WeaponMountOffset. WeaponInputSource has no serializer between
            // this call and the previous one.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponMountOffsetGhostComponentSerializer.GetState(ref state));
            // Serializer 33, for WeaponMuzzleOffset.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponMuzzleOffsetGhostComponentSerializer.GetState(ref state));
            // Serializer 34, for WeaponOwner.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponOwnerGhostComponentSerializer.GetState(ref state));
            // Serializer 35, for WeaponRelativeRotation, the second predicted-only type.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponRelativeRotationGhostComponentSerializer.GetState(ref state));
            // Serializer 36, for WeaponShotSequence, the third predicted-only type.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponShotSequenceGhostComponentSerializer.GetState(ref state));
            // Serializer 37, for WeaponShotSpread.
            collectionData.AddSerializer(PridaLor.PridaLor_WeaponShotSpreadGhostComponentSerializer.GetState(ref state));
            // Serializer 38, for GameplayDefinitionId.
            collectionData.AddSerializer(PridaLor.PridaLor_GameplayDefinitionIdGhostComponentSerializer.GetState(ref state));
            // Serializer 39, for GameplaySuppressed.
            collectionData.AddSerializer(PridaLor.PridaLor_GameplaySuppressedGhostComponentSerializer.GetState(ref state));
            // Serializer 40, for ShipThrustState.
            collectionData.AddSerializer(PridaLor.PridaLor_ShipThrustStateGhostComponentSerializer.GetState(ref state));
            // Serializer 41, for WarpEntryState.
            collectionData.AddSerializer(PridaLor.PridaLor_WarpEntryStateGhostComponentSerializer.GetState(ref state));
            // Serializer 42, for PlayerLevelState.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerLevelStateGhostComponentSerializer.GetState(ref state));
            // Serializer 43, for PlayerUpgradeRank.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerUpgradeRankGhostComponentSerializer.GetState(ref state));
            // Serializer 44, for ResourcePickup. ResourcePickupTarget has no serializer after it.
            collectionData.AddSerializer(PridaLor.PridaLor_ResourcePickupGhostComponentSerializer.GetState(ref state));
            // Serializer 45, for BaseDefenseZone (strategy 68).
            collectionData.AddSerializer(PridaLor.PridaLor_BaseDefenseZoneGhostComponentSerializer.GetState(ref state));
            // Serializer 46, for BaseSafeZone.
            collectionData.AddSerializer(PridaLor.PridaLor_BaseSafeZoneGhostComponentSerializer.GetState(ref state));
            // Serializer 47, for PlayerDeathEventState.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerDeathEventStateGhostComponentSerializer.GetState(ref state));
            // Serializer 48, for PlayerFireControlMode.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerFireControlModeGhostComponentSerializer.GetState(ref state));
            // Serializer 49, for PlayerName.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerNameGhostComponentSerializer.GetState(ref state));
            // Serializer 50, for PlayerSessionId.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerSessionIdGhostComponentSerializer.GetState(ref state));
            // Serializer 51, for PlayerSessionShip.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerSessionShipGhostComponentSerializer.GetState(ref state));
            // Serializer 52, for PlayerSessionState.
            collectionData.AddSerializer(PridaLor.PridaLor_PlayerSessionStateGhostComponentSerializer.GetState(ref state));
            // Serializer 53, for ReplicatedAimTarget.
            collectionData.AddSerializer(PridaLor.PridaLor_ReplicatedAimTargetGhostComponentSerializer.GetState(ref state));
            // Serializer 54, for ReplicatedWeaponDirection.
            collectionData.AddSerializer(PridaLor.PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer.GetState(ref state));
            // Serializer 55, for TeamId.
            collectionData.AddSerializer(PridaLor.PridaLor_TeamIdGhostComponentSerializer.GetState(ref state));
            // Serializer 56, for TeamScore.
            collectionData.AddSerializer(PridaLor.PridaLor_TeamScoreGhostComponentSerializer.GetState(ref state));
            // Serializer 57, for TeamMarkerRadiusOffset and the last in the PridaLor namespace.
            // Only the PhysicsVelocity variant's serializer comes after it.
            collectionData.AddSerializer(PridaLor.PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer.GetState(ref state));
            // This is the serializer for the "Gameplay physics velocity" strategy. Its namespace
            // differs from the EVTATOR serializers because the component type comes from
            // Unity.Physics.
            collectionData.AddSerializer(BraviFen.BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer.GetState(ref state));
            // NetworkPlayerInput is paired with its InputBufferData here, so input handling knows
            // which buffer carries that component's history. Both types also have strategy entries
            // above. The plain component is flagged IsInputComponent and the buffer IsInputBuffer.
            // Only the buffer gets an AddSerializer call, so the buffer is what travels. Renaming
            // or replacing either type means changing this line, both strategy entries and the
            // buffer's serializer line together.
            collectionData.AddInputComponent(global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.NetworkPlayerInput>(), global::Unity.Entities.ComponentType.ReadWrite<global::Unity.NetCode.InputBufferData<global::EVTATOR.NetworkPlayerInput>>());
        }

        /// <summary>
        /// This body only sets state.Enabled, so it runs under Burst with nothing else inside.
        /// </summary>
        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref global::Unity.Entities.SystemState state)
        {
            // All registration is already done in OnCreate, so OnUpdate has nothing to do.
            // Disabling the system on its first update stops it being run every frame. What
            // OnCreate wrote into the singleton stays there.
            state.Enabled = false;
        }
    }
}
