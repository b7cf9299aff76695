/*
 * Builds the selection panel in the bottom-right corner for whatever Selection.CurrentInstance
 * holds, and rebuilds it as that state changes. setVisible removes any existing panel and, when
 * asked to show one, wraps a new inner layout in a frame and registers it with the GUI manager.
 * update and the click handlers later swap a new inner layout into that same frame.
 * createInnerLayout stacks three sections: a header for one entity or a button grid for several,
 * an optional middle section of entity-specific details, and a bottom row of context actions or
 * status icons. Context actions from the last setVisible call are kept in a field and read again
 * on every rebuild.
 */
using UnityEngine;
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan
{
  /**
   * Panel that shows all the buttons for the selected physical entities.
   */
  public class GuiSelectionPanel
  {
    /// <summary>
    /// Frame that lives as long as the panel. update and refresh replace its single element instead
    /// of creating a new panel, so the panel's registration with the GUI manager is kept.
    /// </summary>
    private GuiFrameLayout mMainLayout;   /**< Main layout */
    /// <summary>
    /// Non-null exactly while the panel is shown. isVisible, update and getPosition all depend on
    /// it. Only setVisible assigns it.
    /// </summary>
    private GuiPanel mPanel;              /**< Panel including the layout. */
    /// <summary>
    /// Context actions from the most recent setVisible call, possibly null. createBottomLayout
    /// reads it on every rebuild, so an old list stays in use until setVisible is called again.
    /// </summary>
    private List<ContextAction> mContextActions;  /**< Valid context actions. */
    /// <summary>
    /// Both margins are static readonly, so they are read once when the type is initialized. Later
    /// changes to GuiConstants margins do not reach these two values.
    /// </summary>
    private static readonly float OuterMargin = GuiConstants.getMargin();
    private static readonly float InnerMargin = GuiConstants.getMargin();
    /// <summary>
    /// Unscaled minimum panel width. It is always passed through GuiConstants.getAdjustedSize
    /// before use.
    /// </summary>
    private const float MinWidth            = 320f;
    /// <summary>
    /// Column count of the multi-selection button grid. createMultiSelectionLayout pads smaller
    /// selections with spacers up to this count.
    /// </summary>
    private const int SelectionPanelColumns = 5;

    /**
    * Constructor.
    */
    public GuiSelectionPanel()
    {
    }

    /**
     * Defines if the panel is visible.
     *
     * @param visible Flag that defines the visibility.
     */
    public void setVisible(bool visible, List<ContextAction> contextActions)
    {
      // The list is stored before the visibility check, so even a hiding call replaces the actions
      // that later rebuilds will use.
      mContextActions = contextActions;
      if (mContextActions != null)
      {
        string text = "";
        for (int i = 0; i < mContextActions.Count; i++)
        {
          text += mContextActions[i].getName() + " ";
        }
      }

      // Always remove the panel first. It will be recreated if needed.
      if (mPanel != null)
      {
        // Removing and clearing the old panel first means two setVisible(true) calls in a row
        // still leave exactly one panel registered.
        GuiManager.Instance.removePanel(mPanel);
        mPanel = null;
      }

      // On false the panel stays removed and mPanel stays null, so isVisible reports false and
      // update does nothing until the next setVisible(true).
      if (visible)
      {
        // A new frame with zero margin, so the inner grid's own outer margin alone sets the
        // spacing at the panel edge.
        mMainLayout = new GuiFrameLayout();        
        mMainLayout.setMargin( 0f );
        mMainLayout.setElement( createInnerLayout() );
      
        // The panel is anchored to the right and bottom edges, and it grows from that corner as
        // its content changes.
        mPanel = GuiManager.Instance.createPanel( mMainLayout, "",
          AlignmentFlags.Right | AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture );
      }
    }

    /**
     * Indicates if the panel is visible.
     */
    public bool isVisible()
    {
      // Visibility is tied only to whether a panel object exists, not to any separate flag.
      return mPanel != null;
    }

    /**
     * Update the panel.
     */
    public void update()
    {
      // The check is needed because mMainLayout is null before the first setVisible(true), and it
      // is stale after the panel is hidden. The whole inner layout is rebuilt on every call, so
      // any change to the selection or entity state shows up.
      if (isVisible())
      {
        mMainLayout.setElement(createInnerLayout());
        // The new content can differ in size from the old, so the panel recalculates its size.
        // refresh, which the click handlers use, skips this step.
        mPanel.calculateSize();
      }
    }

    /**
     * Creates the complete layout for all the elements in the selection panel.
     */
    private GuiLayout createInnerLayout()
    {
      // One column, so the top, middle and bottom sections stack vertically in the order they end
      // up in this grid.
      GuiGridLayout mainLayout = new GuiGridLayout( 1 );
      mainLayout.setOuterMargin( OuterMargin );
      mainLayout.setInnerMargin( InnerMargin );

      // The selection is read fresh on every build, and nothing is cached between rebuilds.
      Selection selection = Selection.CurrentInstance;
      int currentSelectionCount = selection.getCount();

      // entity stays null when nothing is selected. Both later isDestroyed calls test the count
      // first, and && short-circuits, so they never run on null.
      PhysicalEntity entity = null;
      if (currentSelectionCount > 0)
      {
        entity = selection.getEntity(0);
      }

      // Construct the top layout.
      GuiGridLayout middleLayout = null;
      // Details are built only for a single entity that still exists. Multi-selection and
      // destroyed entities get no middle section.
      if (currentSelectionCount == 1 && !entity.isDestroyed())
      {
        middleLayout = createMiddleLayout(entity);
      }
   
      // An empty middle grid is left out of the panel, but it is still used below to set the
      // width.
      if (middleLayout != null && middleLayout.getElementCount() > 0)
      {
        mainLayout.add(middleLayout);
      }

      // Determine the width.
      float width = GuiConstants.getAdjustedSize(MinWidth);
      if (middleLayout != null)
      {
        if (middleLayout.getWidth() < width)
        {
          middleLayout.setWidth(width);
        }

        width = middleLayout.getWidth();
      }

      // A single live entity gets the detailed header. Every other case uses the button grid,
      // including an empty selection (spacers only) and a single destroyed entity.
      GuiLayout topLayout = null;
      if (currentSelectionCount == 1 && !entity.isDestroyed())
      {
        topLayout = createTopLayout(entity, width);
      }
      else
      {
        topLayout = createMultiSelectionLayout(selection);
      }
     
      if (topLayout != null)
      {
        // Inserted at index 0 because the middle section may already be in the grid, and the
        // header must sit above it.
        mainLayout.insert(0, topLayout);
      }

      // The bottom row is always added last, even when it ends up empty.
      mainLayout.add(createBottomLayout(width));

      return mainLayout;
    }

    /**
     * Creates the top layout for the selection panel.
     *
     * @param entity Entity for which to create the top layout.
     * @param width Minimum width for the layout.
     *
     * @return Top layout.
     */
    private GuiLayout createTopLayout(PhysicalEntity entity, float width)
    {
      // Non-colour icons on this header are tinted with this colour through GuiModifier.
      Color32 buttonIconColor = GuiSettings.Instance.ButtonIconColor;
      float margin            = GuiConstants.getMargin();
      // A quarter margin is used between the small buttons in the right-hand column.
      float innerMargin       = GuiConstants.getMargin() * 0.25f;

      // The top layout 
      GuiGridLayout layout = new GuiGridLayout( 3 );
      layout.setOuterMargin( 0f );
      layout.setInnerMargin( margin );

      // The entity is both the tooltip source and the callback tag, so clicking the button makes
      // onSelectionClick focus the camera on it.
      GuiButton entityButton = new GuiButton( entity.getIcon(),
        entity.getName(), GuiElementSize.Medium,
        onSelectionClick, entity);
      // Icons that already carry colour are shown as they are. Others are tinted through the
      // content colour.
      if (entity.hasColorIcon())
      {
        layout.add(entityButton);
      }
      else
      {
        layout.add( new GuiModifier( entityButton, buttonIconColor,
          ColorModifierType.ContentColor ) );
      }

      GuiGridLayout textLayout = new GuiGridLayout( 1 );
      textLayout.setMargin( 0f );

      float mediumIconSize  = GuiConstants.getIconSize(GuiElementSize.Medium);
      float smallIconSize   = GuiConstants.getIconSize(GuiElementSize.VerySmall);
      // The label width is what remains after two column gaps, the medium entity icon, two very
      // small buttons and one quarter-margin gap. With width 400, margin 10, medium 48 and very
      // small 16, that is 400 - 20 - 48 - 32 - 2.5 = 297.5.
      float labelSize = width - margin * 2 - mediumIconSize - smallIconSize * 2 - innerMargin;

      // AutoHeight with a fixed width lets long names wrap to more lines instead of widening the
      // panel.
      GuiLabel nameLabel = new GuiLabel( entity.getName(), GuiElementSize.Medium,
        GuiFlags.AutoHeight, labelSize );
      nameLabel.setTextColor( GuiSettings.Instance.TextColor );
      nameLabel.setSkinFont(SkinFont.Bold);

      GuiLabel subtitleLabel = new GuiLabel( entity.getSubtitle(), GuiElementSize.Small,
        GuiFlags.AutoHeight, labelSize );
      subtitleLabel.setSkinFont(SkinFont.Normal);
      subtitleLabel.setTextColor( GuiSettings.Instance.TextColorDark);

      textLayout.add( nameLabel );
      textLayout.add( subtitleLabel );

      layout.add( textLayout );

      GuiGridLayout rightLayout = new GuiGridLayout(-1);
      rightLayout.setInnerMargin(innerMargin);
      rightLayout.setOuterMargin(0f);

      // Temporary entities get no camera-focus button.
      if (!entity.isTemporary())
      {      
        rightLayout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Camera),
          StringList.get("tooltip_focus_camera"), GuiElementSize.VerySmall,
          onFocusCamera, entity), buttonIconColor, ColorModifierType.ContentColor));
      }

      // The help button appears only when the help manager finds a topic for the entity type's
      // help id.
      if (HelpManager.CurrentInstance.findTopic(entity.getEntityType().getHelpTopicId()) != null )
      {
        rightLayout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Help),
          StringList.get("tooltip_help"), GuiElementSize.VerySmall,
          onHelp, entity), buttonIconColor, ColorModifierType.ContentColor ));
      }

      // The column is padded to two elements. Spacers are inserted at the front, so real buttons
      // stay at the end and the column keeps a fixed width. With only help there is one spacer,
      // with no buttons there are two, and with both buttons there are none.
      int spacingCount = 2 - rightLayout.getElementCount();
      for( int i=0; i<spacingCount; i++ )
      {
        rightLayout.insert(0, new GuiSpacing(GuiElementSize.VerySmall));
      }

      layout.add(rightLayout);

      return layout;
    }

    /**
     * Creates the middle layout for the selection panel.
     *
     * @param entity Entity for which to create the middle layout.
     *
     * @return Middle layout.
     */
    private GuiGridLayout createMiddleLayout(PhysicalEntity entity)
    {
      // One column with a background, so each details block below stacks vertically.
      GuiGridLayout layout = new GuiGridLayout( 1, GuiFlags.Background );
      layout.setOuterMargin( GuiConstants.getMargin() );
      layout.setInnerMargin( GuiConstants.getMargin() );

      // Humans skip the extractable-resources list. Every other entity shows it, or nothing if
      // that list is null or empty.
      if (!(entity is Human ))
      {
        addResourceAmounts(entity.getExtractableResources(), StringList.get("extractable_resources"), layout);
      }

      // Cast once here and used for both the condition branch and the structure sections further
      // down.
      Structure structure = entity as Structure;

      // Operational entities show their stats. Non-operational entities can only show a condition
      // bar, and only when they are built structures.
      if (entity.isOperational())
      {
        List<Stat> stats = entity.getStats();
        if (stats != null && stats.Count > 0 )
        {
          GuiGridLayout statsLayout = new GuiGridLayout( 1 );
          statsLayout.setMargin( 0f );

          // stats is already known to be non-null at this point, so this inner check always
          // passes.
          if( stats != null )
          {
            // The layout depends on the count of enabled stats, not stats.Count. With more than
            // two enabled, they become side-by-side vertical bars; otherwise each one gets its own
            // horizontal row.
            if( entity.getEnabledStatCount() > 2)
            {
              addVerticalStats(entity, stats, statsLayout);
            }
            else
            {
              addHorizontalStats(entity, stats, statsLayout);
            }  
          }
         
          layout.add(statsLayout);
        }    
      }
      else
      {
        // A built structure that is not operational still shows its condition as one horizontal
        // bar.
        if (structure != null && structure.isBuilt() )
        {
          GuiGridLayout conditionLayout = new GuiGridLayout( 1 );
          conditionLayout.setMargin( 0f );
          addHorizontalStat(structure, structure.getCondition(), conditionLayout);
          layout.add(conditionLayout);
        }
      }
     
      if (entity.isOperational())
      {
        // The slot groups are added in a fixed order, each with its own column cap. The
        // SlotType.Count pass collects the remaining slot types that addSlots lists.
        if (entity.getSlotCount() > 0)
        {
          GuiGridLayout slotsLayout = new GuiGridLayout( -1 );
          slotsLayout.setOuterMargin( 0f );
          slotsLayout.setInnerMargin( GuiConstants.getMargin() * 2f );

          // The last argument caps the columns of that slot group's grid. Groups with no matching
          // slots add nothing.
          addSlots(entity, SlotType.Human, GuiElementSize.Small, slotsLayout, 5);
          addSlots(entity, SlotType.Animal, GuiElementSize.Small, slotsLayout, 5);
          addSlots(entity, SlotType.Food, GuiElementSize.Small, slotsLayout, 6);
          addSlots(entity, SlotType.AnimalFood, GuiElementSize.Small, slotsLayout, 4);
          addSlots(entity, SlotType.Count, GuiElementSize.Small, slotsLayout, 6);

          layout.add(slotsLayout);
        }
      }
    
      // Crafting items come before structure info, so recipe and queue grids sit above repair,
      // production and storage details.
      if ( structure != null )
      {
        addCraftingItems(structure, layout);
      }

      if (structure != null )
      {
        addStructureInfo(structure, layout);
      }

      // These casts are independent. An entity that matches several of them gets every matching
      // section, in the order written here.
      Buildable buildable = entity as Buildable;
      if (buildable != null)
      {
        addBuildableInfo(buildable, layout);
      }

      Plant plant = entity as Plant;
      if (plant != null)
      {
        addPlantInfo(plant, layout);
      }

      TreeEntity treeEntity = entity as TreeEntity;
      if (treeEntity != null)
      {
        addTreeInfo(treeEntity, layout);
      }

      BankEntity bankEntity = entity as BankEntity;
      if (bankEntity != null)
      {
        addBank(bankEntity, layout);
      }

      MinableEntity minableEntity = entity as MinableEntity;
      if (minableEntity != null)
      {
        addMinable(minableEntity, layout);
      }

      WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
      if (workAreaEntity != null)
      {
        // Work-area entities show the controls of their work area object, not of the entity
        // itself.
        addWorkArea(workAreaEntity.getWorkArea(), layout);
      }

      Animal animal = entity as Animal;
      if (animal != null)
      {
        addDomesticAnimalInfo(animal, layout);
      }

      Resource resource = entity as Resource;
      if (resource != null)
      {
        addResourceInfo(resource, layout);
      }

      return layout;
    }

    /**
     * Creates the bottom layout for the selection panel.
     *
     * @param width Minimum width for the layout.
     *
     * @return Bottom layout.
     */
    private GuiLayout createBottomLayout(float width)
    {
      // Every section of the bottom row is added to this grid, and it is returned even when
      // nothing was added.
      GuiGridLayout layout = new GuiGridLayout( -1 );
      layout.setOuterMargin( 0f );

      int selectionCount = Selection.CurrentInstance.getCount();
      Selection selection = Selection.CurrentInstance;

      // Context buttons need three things: the GUI manager allows them, the stored list is
      // non-empty, and at least one entity is selected.
      if (GameGuiManager.CurrentInstance.shouldShowContextActions())
      {
        if (mContextActions != null && mContextActions.Count > 0 && selection.getCount() > 0)
        {
          layout.add(createContextLayout(mContextActions));
        }
      }

      // Only a single selection adds anything after the context buttons. With several entities
      // selected, the bottom row holds at most the context buttons.
      if( selectionCount == 1 )
      {
        PhysicalEntity entity = selection.getEntity(0);
        
        // With no context actions, the status icons and description take the whole row.
        if (mContextActions == null || mContextActions.Count == 0 )
        {
          GuiLayout statusLayout = createBottomRightLayout(entity, width);
          layout.add(statusLayout);
        }
        else if( entity is Animal)
        {
          // The description fills what the context buttons leave over: the target width minus the
          // row's current width minus one inner margin. With width 400, buttons taking 250 and a
          // margin of 10, the label is 140 wide.
          addDescriptionLabel(layout, entity, width - layout.getWidth() - layout.getInnerMargin(), GuiConstants.getIconSize(GuiElementSize.Medium));
        }
        else if (entity is Structure || entity is Plant )
        {
          addStatus(entity, layout);
          // The spacer is sized after the status icons are added, so it fills the remaining gap.
          // When the context buttons are at index 0, index 1 places the spacer between them and
          // the status icons, which pushes the icons to the right.
          layout.insert(1, new GuiSpacing(width - layout.getWidth() - layout.getInnerMargin(), 1));
        }
      }

      return layout;
    }

    /**
     * Adds the description label to the gridLayout.
     */
    private void addDescriptionLabel(GuiGridLayout layout, Entity entity, float width, float height)
    {
      // The description method is passed as a delegate, not called, so the label gets its text
      // through that callback.
      GuiLabel label = new GuiLabel(entity.getDescription, GuiElementSize.Small, GuiFlags.AlignRight);
      label.setSize(width, height);
      // Anchoring to the lower right keeps the text flush with the panel's right edge, and
      // Overflow clipping lets longer text run past the box instead of being cut.
      label.setAlignment(TextAnchor.LowerRight);
      label.setTextColor(GuiSettings.Instance.TextColorDark);
      label.setTextClipping(TextClipping.Overflow);
      layout.add(label);
    }

    /**
     * Adds the structure information to the gridLayout.
     *
     * @param structure Structure for which to add the information.
     * @param gridLayout Grid layout to which to add the information.
     */
    private void addStructureInfo(Structure structure, GuiGridLayout gridLayout)
    {
      // Pending repair materials come first. addResourceAmounts adds nothing when the list is null
      // or empty.
      addResourceAmounts(structure.getPendingRepairMaterials(), StringList.get("pending_repair_materials"), gridLayout);

      // Production and storage details apply only to built structures.
      if (structure.isBuilt())
      {
        EntityAmount producedResource = structure.getStructureType().getProducedResource();
        if (producedResource != null)
        {
          ResourceType type = producedResource.getResourceType();
          GuiGridLayout resourceLayout = new GuiGridLayout( 2 );
          resourceLayout.setMargin( 0f );
          GuiLabel resourceLabel = new GuiLabel(type.getIcon(), null, type.getName(), GuiElementSize.Medium, GuiFlags.None);
          resourceLayout.add(resourceLabel);

          // The bar polls the structure's remaining-resource ratio through a delegate.
          // setMaxPoints gives it the total, presumably for a points readout.
          GuiBar resourceBar = new GuiBar(type.getName, structure.getResourcesLeftRatio, GuiElementSize.Small, GuiFlags.CenterVertically );
          resourceBar.setMaxPoints(structure.getTotalResources());
          resourceLayout.add(resourceBar);
          gridLayout.add(resourceLayout);
        }

        // Each restricted entity type gets a toggle, six per row. The toggle's tag pairs the
        // structure and the type, so the shared callback knows which rule to change.
        EntityTypeRef<EntityType>[] storageRestrictions = structure.getStructureType().getStorageRestrictions();
        if (storageRestrictions != null)
        {
          GuiGridLayout restrictionsLayout = new GuiGridLayout(6);
          restrictionsLayout.setOuterMargin(0f);
          for (int i = 0; i < storageRestrictions.Length; i++ )
          {
            EntityType restrictedEntityType = storageRestrictions[i].Value;

            KeyValuePair<Structure, EntityType> parameter = new KeyValuePair<Structure, EntityType>(structure, restrictedEntityType);
            bool active = structure.isAllowedStoreEntity(restrictedEntityType);
         
            string tooltip = StringList.get("tooltip_storage_restrictions", restrictedEntityType.getName());
            // The tooltip shows the state at build time. onStorageRestrictionChanged asks for a
            // refresh so the yes/no text is rebuilt after a change.
            tooltip = tooltip + ": " + StringList.get( active ? "yes" : "no" );

            GuiButtonToggle storageRestrictionToggle = new GuiButtonToggle(restrictedEntityType.getIcon(), tooltip,
              GuiElementSize.Small, onStorageRestrictionChanged, parameter, 0f, GuiFlags.LeftClickToggle);
            // The initial toggle state is taken from the structure, so the button matches the
            // current rule.
            storageRestrictionToggle.setValue(active);

            restrictionsLayout.add(storageRestrictionToggle);
          }

          gridLayout.add(restrictionsLayout);
        }        
      }

    }

    /**
     * Called when a storage restriction has changed.
     */
    private void onStorageRestrictionChanged( object tag, bool active )
    {
      // The tag is always the pair built in addStructureInfo. A tag of any other type would make
      // this cast throw.
      KeyValuePair<Structure, EntityType> parameter = (KeyValuePair<Structure, EntityType>)tag;
      parameter.Key.setAllowedStoreEntity(parameter.Value, active);      
      // The structure is changed first, then a refresh is requested, so the rebuilt toggle and
      // tooltip show the new rule.
      GameGuiManager.CurrentInstance.requestRefresh();
    }


    /**
     * Adds a domestic animal information stats to the a gridLayout.
     */
    private void addDomesticAnimalInfo( Animal animal, GuiGridLayout gridLayout)
    {
      // Only living animals that produce something show a production bar.
      if (animal.producesResource() && animal.isAlive())
      {
        EntityAmounts productionAmounts = animal.getAnimalType().getRecurrentProduction();
        // Only the first recurrent-production entry is shown. Any further entries are ignored
        // here.
        EntityAmount productionAmount = productionAmounts.getEntry(0);
        if (productionAmount != null )
        {
          ResourceType type = productionAmount.getResourceType();
          GuiGridLayout resourceLayout = new GuiGridLayout( 2 );
          resourceLayout.setMargin( 0f );
          GuiLabel resourceLabel = new GuiLabel(type.getIcon(), null, type.getName(), GuiElementSize.Medium, GuiFlags.None);
          resourceLayout.add(resourceLabel);

          // The bar polls the animal's production ratio through a delegate, so it moves without a
          // rebuild.
          GuiBar productionBar = new GuiBar(type.getName, animal.getProductionRatio, GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.Smooth | (GuiFlags)4096 );
          resourceLayout.add(productionBar);
          gridLayout.add(resourceLayout);
        }
      }
    }

    /**
     * Adds resource information stats to the a gridLayout.
     */
    private void addResourceInfo(Resource resource, GuiGridLayout gridLayout)
    {
      // The resource type builds its own attributes layout, and this panel only places it.
      gridLayout.add( resource.getResourceType().getAttributesLayout());
    }
    
    /**
     * Adds status indicators for the given entity to the gridLayout.
     *
     * @param entity Entity for which to add the status indicators.
     * @param gridLayout Grid layout to which to add the status indicators.
     */
    private void addStatus(PhysicalEntity entity, GuiGridLayout gridLayout)
    {
      // Icons are collected in a separate grid, so the caller can add them as one tinted element
      // or skip them.
      GuiGridLayout statusLayout = new GuiGridLayout( -1 );
      statusLayout.setOuterMargin(0f);

      Structure structure = entity as Structure;

      // Durability
      if (entity.isOperational())
      {
        float durabilityFactor = entity.getPhysicalEntityType().getDurabilityFactor();
        // Durability shows only when the factor exceeds 1, with the factor's default ToString text
        // in the tooltip.
        if (durabilityFactor > 1f)
        {
          statusLayout.add(createStatusIcon(Icon.Durability, StringList.get("tooltip_durability", durabilityFactor.ToString())));
        }
      }

      // Prestige
      if( entity.isOperational() )
      {
        // The fireplace flag is read from the entity type here, while the restplace check below
        // reads the entity itself.
        if (entity.getEntityType().hasAnyFlag(EntityFlags.Fireplace))
        {
          statusLayout.add(createStatusIcon(Icon.Fireplace, StringList.get("tooltip_fireplace")));
        }

        if (structure != null )
        {
          int prestige = structure.getStructureType().getPrestige();
          // Prestige shows as a number next to its icon, and only when it is positive.
          if (prestige > 0)
          {
            statusLayout.add(createStatusIcon(Icon.Prestige, prestige.ToString(),
              StringList.get("tooltip_status_prestige", prestige.ToString())));
          }

          if (entity.hasAnyFlag(EntityFlags.Restplace)) // Restplace!
          {
            // Restplaces show their human slot capacity, and only when it is above zero.
            int capacity = structure.getStructureType().getCapacity(SlotType.Human);
            if (capacity > 0)
            {
              statusLayout.add(createStatusIcon(Icon.Humans, capacity.ToString(),
                StringList.get("tooltip_status_capacity", capacity.ToString())));
            }
          }
        }
      }

      // Health
      Being being = entity as Being;
      if (being != null)
      {
        // Disease and infection are separate checks, but a being has a single condition value, so
        // at most one of these two icons appears.
        if (being.getCondition() == Condition.Disease)
        {
          statusLayout.add(createStatusIcon(Icon.Disease, StringList.get("tooltip_disease")));
        }

        if (being.getCondition() == Condition.Infection)
        {
          statusLayout.add(createStatusIcon(Icon.Infection, StringList.get("tooltip_infection")));
        }
      }

      Resource resource = entity as Resource;
      if (resource != null)
      {
        // This is else-if, so an entity with both the Heavy and VeryHeavy flags shows only the
        // plain heavy icon. Very heavy uses the same icon, tinted with the negative colour.
        if (resource.hasAnyFlag(EntityFlags.Heavy))
        {
          statusLayout.add(createStatusIcon(Icon.Heavy, StringList.get("tooltip_heavy")));
        }
        else if (resource.hasAnyFlag(EntityFlags.VeryHeavy))
        {
          GuiLabel veryHeavyLabel = createStatusIcon(Icon.Heavy, StringList.get("tooltip_very_heavy"));
          statusLayout.add(new GuiModifier(veryHeavyLabel, GameGuiManager.NegativeColor, ColorModifierType.Color));
        }
      }
      
      Resident resident = entity as Resident;
      // Dead residents skip the efficiency check entirely.
      if (resident != null && resident.isAlive())
      {
        // Starvation.
        if (resident.getEfficiencyRatio() < 1f)
        {
          GuiLabel statsLabel = createStatusIcon(Icon.LowStats, StringList.get("tooltip_low_stats"));
          statusLayout.add(new GuiModifier(statsLabel, GameGuiManager.NegativeColor, ColorModifierType.Color));
        }
      }

      Plant plant = entity as Plant;
      if (plant != null)
      {
        if (plant.isDiseased() )
        {
          statusLayout.add(createStatusIcon(Icon.PlantDisease, StringList.get("tooltip_plant_disease")));
        }
      }

      // The grid is added only when it holds at least one icon. The whole grid is tinted with the
      // icon colour, on top of any per-icon tint.
      if (statusLayout.getElementCount() > 0)
      {
        gridLayout.add( new GuiModifier(statusLayout, GuiSettings.Instance.IconColor, ColorModifierType.Color ));
      }
    }


    /**
     * Adds the buildable info.
     */
    private void addBuildableInfo(Buildable buildable, GuiGridLayout gridLayout)
    {
      // Pending construction materials are listed first. addResourceAmounts skips null or empty
      // lists.
      addResourceAmounts(buildable.getPendingConstructionMaterials(), StringList.get("pending_construction_materials"), gridLayout);

      // Build progress shows only once every material has arrived and construction has not
      // finished.
      if (!buildable.isBuilt() && !buildable.anyPendingConstructionMaterials())
      {
        // Add a build progress information.
        addProgress(gridLayout, GlobalResources.getIcon(Icon.Build), StringList.get("build_progress"), buildable.getBuildProgress);
      }

      float recycleProgress = buildable.getRecycleProgress();
      // Recycle progress shows only while recycling is underway: strictly above 0 and below 1.
      if (recycleProgress > 0f && recycleProgress < 1f)
      {
        // Add a recycle progress information.
        addProgress(gridLayout, GlobalResources.getContextIcon(ContextActionType.Recycle), StringList.get("recycle_progress"), buildable.getRecycleProgress);
      }
    }

    /// <summary>
    /// One row with three columns: a tinted icon label with the given name, then a bar that polls
    /// the callback, so progress moves without a rebuild.
    /// </summary>
    private void addProgress(GuiGridLayout gridLayout, Texture2D icon, string name, FloatCallback callback)
    {
      GuiGridLayout progressLayout = new GuiGridLayout(3);
      progressLayout.setOuterMargin(0f);

      progressLayout.add(new GuiModifier(new GuiLabel(icon,null,
        name, GuiElementSize.Medium, GuiFlags.None), GuiSettings.Instance.IconColor, ColorModifierType.Color));
      progressLayout.add(new GuiBar(name, callback, null, GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.Smooth));
      gridLayout.add(progressLayout);
    }

    private void addPlantInfo(Plant plant, GuiGridLayout gridLayout)
    {
      float plantingProgress = plant.getPlantingProgress();
      // Planting progress shows only while it is strictly between 0 and 1.
      if (plantingProgress > 0f && plantingProgress < 1f)
      {
        addProgress(gridLayout, GlobalResources.getIcon(Icon.Plant), StringList.get("planting_progress"), plant.getPlantingProgress);
      }

      TreePrototypeParameters parameters = plant.getPlantType().getTreePrototypeParameters();

      EntityAmounts producedResources = null;
      // Plants in Cutting production mode take their produced resources from the secondary
      // gameplay parameters. All other modes use the primary ones.
      if (parameters.GameplayParameters.ProductionMode != ProductionMode.Cutting)
      {
        producedResources = new EntityAmounts(parameters.GameplayParameters.ProducedResources);
      }
      else
      {
        producedResources = new EntityAmounts(parameters.SecondaryGameplayParameters.ProducedResources);
      }
      
      // Each produced resource gets a limit row built by GuiLimitsPanel, in entry order.
      for (int i = 0; i < producedResources.getEntryCount(); i++)
      {
        gridLayout.add (GuiLimitsPanel.createResourceLimitLayout(producedResources.getEntry(i).getResourceType()));
      }
    }

    private void addTreeInfo(TreeEntity treeEntity, GuiGridLayout gridLayout)
    {
      TreeRef treeRef = treeEntity.getTreeRef();
      float actionProgress = treeRef.getActionProgress();
      // The bar appears only while an action on the tree is underway, and it then polls the
      // progress through a delegate.
      if (actionProgress > 0f && actionProgress < 1f)
      {
        gridLayout.add(new GuiBar(StringList.get("action_progress"), treeRef.getActionProgress, null, GuiElementSize.Small, GuiFlags.Smooth));
      }
    }

    /**
     * Adds the resource amounts to the gridLayout.
     *
     * @param resourceAmounts Amounts of resources to display.
     * @param text Header text to display if anything to display.
     * @param gridLayout Grid layout to which to add the amounts.
     */
    private void addResourceAmounts(EntityAmounts resourceAmounts, string text, GuiGridLayout gridLayout)
    {
      // A null list or one with no entities adds nothing at all, header included.
      if (resourceAmounts != null && resourceAmounts.anyEntities())
      {
        GuiGridLayout resourceAmountsLayout = new GuiGridLayout( 1 );
        resourceAmountsLayout.setOuterMargin(0f);
        resourceAmountsLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
        if (resourceAmounts != null && resourceAmounts.getEntryCount() > 0)
        {
          // AutoSize with an unbounded width keeps the header on one line at its natural width.
          GuiLabel resourceLabel = new GuiLabel(text, GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
          resourceLabel.setTextColor(GuiSettings.Instance.TextColorDark);
          resourceAmountsLayout.add(resourceLabel);
          // The header and the amounts stack in one column with a half-margin gap between them.
          resourceAmountsLayout.add(new GuiCostsLabel(resourceAmounts, false));
        }

        gridLayout.add(resourceAmountsLayout);

      }
    }

    /**
     * Adds a vertical stats to the gridLayout. Used when there are many stats.
     * 
     * @param stats Stats to add.
     * @param gridLayout Grid layout to which to add the stats.
     */
    private void addVerticalStats( PhysicalEntity entity, List<Stat> stats, GuiGridLayout gridLayout)
    {
      // Each enabled stat becomes one cell with its bar above its icon, and the cells are laid out
      // together in one grid.
      GuiGridLayout statsLayout = new GuiGridLayout(-1);
      statsLayout.setMargin(0f);
      statsLayout.setInnerMargin( GuiConstants.getMargin() * 1.5f );

      for (int i = 0; i < stats.Count; i++)
      {
        if (stats[i] != null && stats[i].isEnabled() )
        {
          Icon icon = stats[i].getIcon();
          GuiGridLayout layout = new GuiGridLayout(1);
          layout.setOuterMargin(0f);

          Stat stat = stats[i];
          GuiBar statBar = new GuiBar(stat.getName(), stat.getValue, stat.getColor,
            GuiElementSize.Small, GuiFlags.CenterHorizontally | GuiFlags.AutoHeight | GuiFlags.Smooth);
          // Health stats and stats of type None get a maximum equal to the entity's maximum
          // health, rounded to a whole number. A maximum of 99.6 becomes 100.
          if (stat.getStatType() == StatType.Health || stat.getStatType() == StatType.None)
          {
            statBar.setMaxPoints(Mathf.RoundToInt(entity.getMaxHealth()));
          }

          layout.add(statBar);

          // Icon.Count works as a no-icon value here, so a stat with it shows only its bar.
          if (icon != Icon.Count)
          {
            GuiLabel statLabel = new GuiLabel(GlobalResources.getIcon(icon), null, stats[i].getName(), GuiElementSize.Medium, GuiFlags.None);
            layout.add(new GuiModifier(statLabel, GuiSettings.Instance.StatIconColor, ColorModifierType.Color));
          }

          statsLayout.add(layout);
        }
      }

      gridLayout.add(statsLayout);
    }

    /**
     * Adds horizontal stats to the gridLayout. Used when there are few stats.
     * 
     * @param entity Being for which to add the stats.
     * @param stats Stats to add.
     * @param gridLayout Grid layout to which to add the stats.
     */
    private void addHorizontalStats( PhysicalEntity entity, List<Stat> stats, GuiGridLayout gridLayout)
    {
      // Null and disabled entries are skipped, so only enabled stats get rows.
      for (int i = 0; i < stats.Count; i++)
      {
        if (stats[i] != null && stats[i].isEnabled() )
        {
          addHorizontalStat(entity, stats[i], gridLayout );
        }
      }
    }

    /**
     * Adds a horizontal stats to the gridLayout.
     * 
     * @param stat Stat stat to add.
     * @param gridLayout Grid layout to which to add the stat.
     */
    private void addHorizontalStat(PhysicalEntity entity, Stat stat, GuiGridLayout gridLayout)
    {
      // One row: an optional tinted icon, then a half-margin spacer, then the bar.
      Icon icon = stat.getIcon();
      GuiGridLayout layout = new GuiGridLayout(-1);
      layout.setMargin(0f);

      if (icon != Icon.Count)
      {
        layout.add(new GuiModifier(new GuiLabel(GlobalResources.getIcon(icon), null,
          stat.getName(), GuiElementSize.Medium, GuiFlags.None), GuiSettings.Instance.StatIconColor, ColorModifierType.Color));
      }

      layout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1f));

      GuiBar statBar = new GuiBar(stat.getName(), stat.getValue, stat.getColor,
        GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.Smooth );
      // Same maximum rule as the vertical layout: health and None stats use the rounded maximum
      // health.
      if (stat.getStatType() == StatType.Health || stat.getStatType() == StatType.None)
      {
        statBar.setMaxPoints(Mathf.RoundToInt(entity.getMaxHealth()));
      }

      layout.add(statBar);

      gridLayout.add(layout);
    }
    /**
     * Create a small icon to put in the status indicator list.
     *
     * @param icon Icon to use.
     * @param text Text to display inside the indicator.
     * @param tooltip Message to display when hovering over the indicator.
     *
     * @return GuiLabel. A label that can be added to other GUI layouts.
    */
    private GuiLabel createStatusIcon(Icon icon, string text, string tooltip)
    {
      // This overload shows text next to the icon, auto-sized, and puts the tooltip on the label.
      GuiLabel label = new GuiLabel(GlobalResources.getIcon(icon), text, GuiElementSize.Small, GuiFlags.AutoSize);

      label.setTooltip(tooltip);
      return label;
    }

    /**
     * Create a small icon to put in the status indicator list.
     *
     * @param icon Icon to use.
     * @param tooltip Message to display when hovering over the indicator.
     *
     * @return GuiLabel. A label that can be added to other GUI layouts.
    */
    private GuiLabel createStatusIcon(Icon icon, string tooltip)
    {
      // This overload passes null for the label's second argument and puts the tooltip string in
      // its third argument, with no setTooltip call.
      GuiLabel label = new GuiLabel(GlobalResources.getIcon(icon), null, tooltip, GuiElementSize.Small, GuiFlags.None);
      return label;
    }

    /**
     * Adds the crafting items to the grid layout.
     *
     * @param structure Structure for which to add the buttons.
     * @param gridLayout Grid layout to which to add the buttons.
     */
    private void addCraftingItems( Structure structure, GuiGridLayout gridLayout)
    {
      // Crafting controls appear only while the structure is operational.
      if (structure.isOperational())
      {
        // itemCount counts recipes and producible transport types from the structure type,
        // including recipes that addRecipes later hides. It decides the column count and whether
        // the section appears at all.
        int itemCount = 0;
        EntityTypeRef<Recipe>[] recipeRefs = structure.getStructureType().getRecipes();
        if (recipeRefs != null && recipeRefs.Length > 0)
        {
          itemCount += recipeRefs.Length;
        }

        EntityTypeRef<TransportType>[] transportRefs = structure.getStructureType().getProducedTransports();
        if (transportRefs != null && transportRefs.Length > 0)
        {
          itemCount += transportRefs.Length;
        }

        if( itemCount > 0 )
        {
          int columnCount = 8;

          // Eight columns by default. Exactly 14 items use 7 columns instead, which gives two full
          // rows of 7 rather than one of 8 and one of 6.
          if (itemCount == 14)
          {
            columnCount = 7;
          }

          // recipeSize is the number of queued items: crafting recipes plus unbuilt transports for
          // this structure. At or above GameplayConstants.MaxQueuedCraftingItems, every new-item
          // button is disabled.
          int recipeSize = structure.getCraftRecipeCount();
          List<Transport> transports = null;
          if (structure.getStructureType().getProducedTransports() != null)
          {
            transports = EntityManager.CurrentInstance.findUnbuildTransports(structure);
            if (transports != null)
            {
              recipeSize += transports.Count;
            }
          }

          GuiGridLayout recipesLayout = new GuiGridLayout( columnCount );
          recipesLayout.setOuterMargin(0f);
          bool limitReached = recipeSize >= GameplayConstants.MaxQueuedCraftingItems;
          addRecipes(structure, recipesLayout, limitReached);
          addProducedTransports(structure, recipesLayout, limitReached);
          gridLayout.add(recipesLayout);

          int queueRecipeColumnCount = 8;
          GuiGridLayout queueLayout = new GuiGridLayout(queueRecipeColumnCount, GuiFlags.Background);
          queueLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
          // With something queued, the queue grid shows it. Otherwise it shows a no-recipe
          // message.
          if (recipeSize > 0)
          {
            addQueuedRecipes(structure, queueLayout);
            if (transports != null)
            {
              addQueuedTransports(transports, queueLayout);
            }
          }
          else
          {
            // Display a message that a recipe needs to be selected.
            GuiLabel noRecipeLabel = new GuiLabel(StringList.get("no_recipe"),
              GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
            noRecipeLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            queueLayout.add(noRecipeLabel);
          }

          float size = GuiConstants.getIconSize(GuiElementSize.Small);
          // The queue box has a fixed size. Its width is eight small icons, seven inner margins
          // and two outer margins; its height is two small icons. With an icon of 32, inner 4 and
          // outer 5, that is 256 + 28 + 10 = 294 by 64.
          queueLayout.setSize(size * queueRecipeColumnCount + queueLayout.getInnerMargin() *
            (queueRecipeColumnCount - 1) + queueLayout.getOuterMargin() *2f, size * 2 );
          

          gridLayout.add(queueLayout);
        }
        
      }     
    }

    /**
     * Adds the crafting items to the grid layout.
     *
     * @param structure Structure for which to add the buttons.
     * @param gridLayout Grid layout to which to add the buttons.
     */
    private void addRecipes(Structure structure, GuiGridLayout gridLayout, bool limitReached)
    {
      EntityTypeRef<Recipe>[] recipeReferences = structure.getStructureType().getRecipes();
      float smallIconSize = GuiConstants.getIconSize(GuiElementSize.Small);
      float mediumIconSize = GuiConstants.getIconSize(GuiElementSize.Medium);
      // Buttons are sized halfway between the small and medium icon sizes. With 32 and 48 that is
      // 40.
      float buttonSize = (smallIconSize + mediumIconSize) * 0.5f;

      int recipeCount = recipeReferences.Length;
      // Index i always refers to the position in the structure type's recipe array, even when
      // hidden recipes are skipped. The toggle callback and the continuous state depend on that
      // index.
      for (int i = 0; i < recipeCount; i++)
      {
        Recipe recipe = recipeReferences[i].Value;   
     
        if( GameGuiManager.CurrentInstance.isVisible(recipe) )
        {
          // The tooltip is a compound key built from the structure id and the recipe id. Clicking
          // calls onCraft with the pair.
          GuiButtonToggle craftingButton = new GuiButtonToggle(recipe.getIcon(),
            "Production:" + structure.getId() + ":" + recipe.getId(),
            GuiElementSize.Medium, onCraft, new Pair<Structure, Recipe>(structure, recipe));
          craftingButton.setSize(buttonSize, buttonSize);
          craftingButton.setToggleCallback(structure.setRecipeActiveCallback, i);
          craftingButton.setValue(structure.isRecipeContinous(i));
          craftingButton.setBackground(GlobalResources.getUiImage(UiImage.ButtonCraft));

          bool requirementsMet = EntityManager.CurrentInstance.areRequirementsMet(recipe);

          // Recipes with unmet requirements are still shown, disabled, unless the GUI manager is
          // set to hide disabled UI.
          if (requirementsMet || !GameGuiManager.CurrentInstance.shouldHideDisabledUi() )
          {
            GuiModifier modifier = new GuiModifier(craftingButton);

            // The marker lookup uses the entity type of the recipe's first output. A marked button
            // skips the lock-flag check below, but it can still be disabled by the queue limit or
            // by unmet requirements.
            if (MarkerManager.CurrentInstance.anyMarkers(UiMarkerType.Craft, recipe.getOutputs().getEntry(0).getEntityType()))
            {
              gridLayout.add(new GuiMarker(modifier, GuiElementSize.Medium));
            }
            else
            {
              if (GameGuiManager.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes))
              {
                modifier.setEnabled(false);
                craftingButton.setFrozen(true);
              }

              gridLayout.add(modifier);
            }

            if (limitReached)
            {
              modifier.setEnabled(false);
            }

            // The tooltip key is changed so the tooltip explains the missing requirements.
            if (!requirementsMet)
            {
              modifier.setEnabled(false);
              craftingButton.setTooltip("EntityTypeRequirements:" + recipe.getId());
            }
          }
        }
      }
    }

    /**
     * Adds the produced transports to the grid layout.
     *
     * @param structure Structure for which to add the buttons.
     * @param gridLayout Grid layout to which to add the buttons.
     */
    private void addProducedTransports(Structure structure, GuiGridLayout gridLayout, bool limitReached)
    {
      // The operational check is repeated here, though addCraftingItems already made it.
      if (structure.isOperational())
      {
        EntityTypeRef<TransportType>[] producedTransportRefs = structure.getStructureType().getProducedTransports();
        if (producedTransportRefs != null && producedTransportRefs.Length > 0 )
        {
          int count = producedTransportRefs.Length;
          float smallIconSize = GuiConstants.getIconSize(GuiElementSize.Small);
          float mediumIconSize = GuiConstants.getIconSize(GuiElementSize.Medium);          
          float buttonSize = (smallIconSize + mediumIconSize) * 0.5f;
        
          for (int i = 0; i < count; i++)
          {
            TransportType transportType = producedTransportRefs[i].Value;
            GuiButtonToggle producedTransportButton = new GuiButtonToggle(transportType.getIcon(),
              "Production:" + structure.getId() + ":" + transportType.getId(),
             GuiElementSize.Medium, onProduceTransport, new Pair<Structure, TransportType>(structure, transportType));
            producedTransportButton.setSize( buttonSize, buttonSize );
            producedTransportButton.setToggleCallback(structure.setProducedTransportActiveCallback, i);
            producedTransportButton.setValue( structure.isProducedTransportContinuous(i));
            producedTransportButton.setBackground(GlobalResources.getUiImage(UiImage.ButtonCraft));
                        
            bool requirementsMet = EntityManager.CurrentInstance.areRequirementsMet(transportType);

            // Same show-or-hide rule as recipes. Unlike recipes, transports are tinted, have no
            // marker lookup, and a lock flag disables them just as the queue limit does.
            if (requirementsMet || !GameGuiManager.CurrentInstance.shouldHideDisabledUi() )
            {
              GuiModifier modifier = new GuiModifier(producedTransportButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);

              if (GameGuiManager.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes) ||
                limitReached)
              {
                modifier.setEnabled(false);
              }

              gridLayout.add(modifier);

              if (!requirementsMet)
              {
                modifier.setEnabled(false);
                producedTransportButton.setTooltip("EntityTypeRequirements:" + transportType.getId());
              }
            }
          }
        }
      }
    }

    /**
     * Adds the queued recipes to the gridLayout.
     *
     * @param structure Structure for which to add the queued recipes.
     * @param gridLayout Grid layout to which to add the queued recipes.
     */
    private void addQueuedRecipes(Structure structure, GuiGridLayout gridLayout)
    {
      int queuedRecipeCount = structure.getCraftRecipeCount();
      // Each queued craft gets a button bar that polls its own progress delegate.
      for (int i = 0; i < queuedRecipeCount; i++)
      {
        CraftRecipe craftRecipe = structure.getCraftRecipe(i);
        if (craftRecipe != null)
        {
          bool laborRequired = craftRecipe.getRecipe().isLaborRequired();
          // Labor-based recipes get the crafting-progress tooltip. Others show only the recipe
          // name.
          string tooltip = laborRequired ? StringList.get("tooltip_crafting_progress", craftRecipe.getRecipe().getName()) : craftRecipe.getRecipe().getName();
          GuiButtonBar recipeButton = new GuiButtonBar(craftRecipe.getRecipe().getIcon(), tooltip,
            GuiElementSize.Small, structure.getCraftRecipe(i).getProgress, null);


          // Recipes that need no labor, and every queued recipe while crafting is locked, are
          // wrapped in a modifier made with false and get no cancel callback. Only the other
          // branch can cancel with a right-click.
          if (!laborRequired || GameGuiManager.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes))
          {
            gridLayout.add(new GuiModifier(recipeButton, false));
          }
          else
          {
            recipeButton.setRightClickCallback(onCancelCrafting, craftRecipe);
            gridLayout.add(recipeButton);
          }        
        }
      }
    }

    /**
     * Adds the queued transports to the gridLayout.
     *
     * @param transport List of transports.
     */
    private void addQueuedTransports(List<Transport> transports, GuiGridLayout gridLayout)
    {
      for (int i = 0; i < transports.Count; i++)
      {
        Transport transport = transports[i];
        // Each unbuilt transport shows its build progress. A right-click cancels it through
        // onCancelTransport.
        GuiButtonBar transportButton = new GuiButtonBar(transport.getIcon(),
          StringList.get("tooltip_crafting_progress", transport.getName()), GuiElementSize.Small, transport.getBuildProgress);
        transportButton.setRightClickCallback(onCancelTransport, transport);
        gridLayout.add(new GuiModifier(transportButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
      }
    }

    /**
     * Adds the minable to the grid layout.
     *
     * @param minableEntity Minable entity for which to add the information.
     * @param gridLayout Grid layout to which to add the information.
     */
    private void addMinable(MinableEntity minableEntity, GuiGridLayout gridLayout)
    {
      GuiGridLayout minableLayout = new GuiGridLayout(-1);
      minableLayout.setOuterMargin(0f);

      // The minable data is reached through the entity's reference, not through the entity itself.
      Minable minable = minableEntity.getMinableRef().getMinable();
     
      GuiLabel minableLabel = new GuiLabel(minable.getResourceType().getIcon(), GuiElementSize.Medium, GuiFlags.None);
      minableLabel.setTooltip(minableEntity.getName());
      minableLayout.add(minableLabel);

      GuiBar minableBar = new GuiBar(minableEntity.getName(), minable.getRatio, null, GuiElementSize.Small,
        GuiFlags.CenterVertically | GuiFlags.Smooth );
      // The bar polls the remaining ratio, and its maximum is the original amount.
      minableBar.setMaxPoints(minable.getOriginalAmount());
      minableLayout.add(minableBar);

      gridLayout.add(minableLayout);
    }

    /**
     * Adds the bank to the gridLayout.
     */
    private void addBank(BankEntity bankEntity, GuiGridLayout gridLayout)
    {

      GuiGridLayout fishLayout = new GuiGridLayout(-1);
      fishLayout.setMargin(0f);

      // Fish and mud each get a row of icon, half-margin spacer and polling bar. Mud's type is
      // looked up by a fixed id on every build.
      ResourceType fishType = EntityTypeConstants.CurrentInstance.getRawFishType();

      fishLayout.add(new GuiLabel(fishType.getIcon(), null, StringList.get("fish_amount"), GuiElementSize.Medium, GuiFlags.None));
      fishLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1f));
      fishLayout.add(new GuiBar(StringList.get("fish_amount"), bankEntity.getBankRef().getBank().getFishAmount, null, GuiElementSize.Small,
        GuiFlags.CenterVertically | GuiFlags.Smooth | (GuiFlags)4096 ));

      GuiGridLayout mudLayout = new GuiGridLayout(-1);
      ResourceType mudType = EntityTypeManager.CurrentInstance.findById<ResourceType>("mud");
      mudLayout.setMargin(0f);
      mudLayout.add(new GuiLabel(mudType.getIcon(), null, StringList.get("mud_amount"), GuiElementSize.Medium, GuiFlags.None));
      mudLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1f));
      mudLayout.add(new GuiBar(StringList.get("mud_amount"), bankEntity.getBankRef().getBank().getMudAmount, null, GuiElementSize.Small,
        GuiFlags.CenterVertically | GuiFlags.Smooth | (GuiFlags)4096 ));

      gridLayout.add(fishLayout);
      gridLayout.add(mudLayout);
    }

    /**
     * Adds the slots to the grid layout.
     *
     * @param entity Entity for which to add the slots.
     * @param gridLayout Grid layout to which to add the slots.
     */
    private void addSlots(PhysicalEntity entity, SlotType slotType, GuiElementSize elementSize, GuiGridLayout gridLayout, int maxColumns)
    {
      int slotCount = entity.getSlotCount();
      if (slotCount > 0)
      {
        List<Slot> slots = new List<Slot>();
        for (int i = 0; i < slotCount; i++)
        {
          Slot slot = entity.getSlot(i);

          // A slot is included when its type matches exactly. The SlotType.Count pass also takes
          // clothing, wood, rock, none, tool and single-resource slots, so they all share one
          // grid.
          bool addSlot = slot.getSlotType() == slotType;
          if (!addSlot)
          {
            if (slotType == SlotType.Count)
            {
              if (slot.getSlotType() == SlotType.Clothing ||
                slot.getSlotType() == SlotType.Wood ||
                slot.getSlotType() == SlotType.Rock ||
                slot.getSlotType() == SlotType.None ||
                slot.getSlotType() == SlotType.Tool ||
                slot.getSlotType() == SlotType.SingleResource)
              {
                addSlot = true;
              }
            }
          }

          if (addSlot)
          {
            slots.Add(slot);
          }
        }

        // The column count is the smaller of the cap and the number of matches. Seven food slots
        // with a cap of 6 give two rows of 6 and 1.
        GuiGridLayout slotsLayout = new GuiGridLayout(Mathf.Min(maxColumns,slots.Count));
        slotsLayout.setOuterMargin(0f);

        for (int i = 0; i < slots.Count; i++)
        {
          // Slots are clickable only on structures that allow emptying, and a click empties that
          // slot through onSlotCallback.
          if( entity is Structure && entity.canEmptySlots( ) )
          {
            slotsLayout.add(new GuiSlot(slots[i], elementSize, onSlotCallback, slots[i]));
          }
          else
          {
            slotsLayout.add(new GuiSlot(slots[i], elementSize)); 
          }
        }

        // When no slot matched, the zero-column grid is not added to the parent.
        if (slotsLayout.getElementCount() > 0)
        {
          gridLayout.add(slotsLayout);
        }
      }
    }

    /**
     * Called when a slot is clicked.
     *
     */
    private void onSlotCallback( object parameter )
    {
      // The action always applies to the first selected entity. If that entity is not a structure,
      // the click does nothing.
      Structure structure = Selection.CurrentInstance.getEntity(0) as Structure;
      if (structure != null)
      {
        structure.emptySlot((Slot)parameter);
      }
    }


    /**
     * Adds the work area to the gridLayout.
     */
    private void addWorkArea(WorkArea workArea, GuiGridLayout gridLayout )
    {
      WorkAreaType workAreaType = workArea.getWorkAreaType();

      GuiGridLayout workAreaLayout = new GuiGridLayout(-1);
      workAreaLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
      workAreaLayout.setOuterMargin(0f);

      string[] elementTexts = new string[] { "1", "2", "3", "4", "5" };
      // The selector offers 1 to 5 as indices 0 to 4, so it starts at maxTasks - 1. A maximum of 3
      // selects index 2, labelled 3.
      GuiSelector workAreaSelector = new GuiSelector(elementTexts, workArea.getMaxTasks() - 1,
        GuiElementSize.Small, GuiFlags.CenterVertically, onTaskCount, workArea);

      string tooltip = StringList.get("tooltip_work_area_max_people");
      // The selector is made 3.5 times as wide as it is tall.
      workAreaSelector.setWidth(workAreaSelector.getSize().y * 3.5f);

      workAreaLayout.add(new GuiModifier(new GuiLabel(GlobalResources.getIcon(Icon.Humans),
        null,tooltip, GuiElementSize.Medium, GuiFlags.None), GuiSettings.Instance.IconColor, ColorModifierType.Color));

      workAreaSelector.setTooltip(tooltip);
      // A work-area marker for this work area type wraps the selector to highlight it.
      if (MarkerManager.CurrentInstance.anyWorkAreaMarkers(UiMarkerType.WorkAreaMaxPeople, workAreaType ))
      {
        workAreaLayout.add(new GuiMarker(workAreaSelector, GuiElementSize.Small));
      }
      else
      {
        workAreaLayout.add(workAreaSelector);
      }

      workAreaSelector.setTextColor(GuiSettings.Instance.TextColor);
      workAreaSelector.setArrowColor(GuiSettings.Instance.TextColor);

      gridLayout.add(workAreaLayout);

      GuiGridLayout limitsGridLayout = new GuiGridLayout(1);
      limitsGridLayout.setOuterMargin(0);
      limitsGridLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f );

      int count = workAreaType.getTargetResourceTypeCount();
      // SubCategory.Count is the starting value, so the first resource type always gets a limit
      // row. After that, a new row appears only when the subcategory differs from the previous
      // type's, so only consecutive types are merged.
      SubCategory lastSubCategory = SubCategory.Count;
      for (int i = 0; i < count; i++)
      {
        ResourceType resourceType = workAreaType.getTargetResourceType(i);
        if (resourceType.getSubCategory() != lastSubCategory)
        {
          limitsGridLayout.add(GuiLimitsPanel.createResourceLimitLayout(resourceType));
          lastSubCategory = resourceType.getSubCategory();
        }
      }

      gridLayout.add(limitsGridLayout);
    }

    public void onTaskCount(GuiSelector selector, object tag, int value)
    {
      WorkArea workArea = (WorkArea)tag;
      // Converts the selector's zero-based index back to a task count, so index 4 sets 5.
      workArea.setMaxTasks(value + 1);
      

    }

    /**
     * Creates the multi selection layout.
     *
     * @param selection Current selection.
     */
    private GuiLayout createMultiSelectionLayout(Selection selection)
    {
      GuiGridLayout layout = new GuiGridLayout(1);
      layout.setOuterMargin(0f);
      layout.setInnerMargin(InnerMargin);

      GuiGridLayout buttonLayout = new GuiGridLayout(SelectionPanelColumns);
      buttonLayout.setOuterMargin(0f);

      for (int i = 0; i < selection.getCount(); i++)
      {
        PhysicalEntity entity = selection.getEntity(i);
        Color32 color = GuiSettings.Instance.ButtonIconColor;

        Animal animal = entity as Animal;
        // Non-adult animals are tinted with the icon colour instead of the button colour, which
        // tells them apart in the grid.
        if (animal != null && animal.getAge() != Age.Adult)
        {
          color = GuiSettings.Instance.IconColor;
        }

        // The tooltip adds a shared multi-selection hint below each entity's own selection
        // tooltip, which explains the shift-click behaviour.
        GuiButton button = new GuiButton( entity.getIcon(),
          entity.getSelectionTooltip() + "\n" + StringList.get("tooltip_multiselected_entity"),
          GuiElementSize.Medium, onMultiSelectionClick, entity);

        buttonLayout.add(new GuiModifier(button, color, ColorModifierType.ContentColor));
      }

      float mediumIconSize = GuiConstants.getIconSize(GuiElementSize.Medium);
      // Spacers fill the first row when fewer than SelectionPanelColumns entities are selected.
      // With five or more there is no padding.
      for( int i = selection.getCount(); i < SelectionPanelColumns; i++ )
      {
        buttonLayout.add(new GuiSpacing(mediumIconSize, mediumIconSize));
      }

      layout.add(buttonLayout);

      return layout;
    }

    /**
     * Called when the player clicks on a crafting button.
     */
    private void onCraft( object parameter )
    {
      // The tag is the structure and recipe pair from addRecipes. The craft is queued first and
      // then the panel is rebuilt.
      Pair<Structure,Recipe> pair = (Pair<Structure,Recipe>)parameter;
      Structure structure = pair.getFirst();
      structure.craft(pair.getSecond());
      refresh();
    }

    private void onProduceTransport(object parameter)
    {
      // Same pattern as onCraft, for the structure and transport type pair from
      // addProducedTransports.
      Pair<Structure, TransportType> pair = (Pair<Structure, TransportType>)parameter;
      Structure structure = pair.getFirst();
      structure.produceTransport(pair.getSecond());
      refresh();
    }

    /**
     * Refresh the panel.
     */
    private void refresh()
    {
      // Replaces the inner layout without calling calculateSize, unlike update.
      mMainLayout.setElement( createInnerLayout() );
    }

    /**
     * Called when the player cancels crafting.
     */
    private void onCancelCrafting(object parameter )
    {
      CraftRecipe craftRecipe = (CraftRecipe)parameter;
      // The structure is taken from the first selected entity, not from the tag. The tag only
      // identifies which queued craft to cancel.
      Structure structure = Selection.CurrentInstance.getEntity(0) as Structure;
      structure.cancelCrafting(craftRecipe);
      refresh();
    }

    /**
     * Called when the player cancels the creation of a Transport.
     **/
    private void onCancelTransport(object parameter)
    {
      // This handler does not rebuild the panel itself.
      TaskManager.CurrentInstance.cancelConstruction((Transport)parameter);
    }

    /**
     * Called when the player clicks on a selection button.
     */
    private void onSelectionClick( object tag )
    {
      // Moves the camera to the entity. The camera button uses setCameraModeFocusEntity instead.
      GameCamera.CurrentInstance.focus( (PhysicalEntity)tag );
    }

    /**
     * Called when the player clicks on a multi selection button.
     */
    private void onMultiSelectionClick( object tag )
    {
      // Either shift key removes the clicked entity from the selection. A plain click passes it to
      // select.
      if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) )
      {
        Selection.CurrentInstance.deselect((PhysicalEntity)tag);
      }
      else
      {
        Selection.CurrentInstance.select((PhysicalEntity)tag);
      }
    }

    /**
     * Called when the player clicks on the help button.
     */
    public void onHelp( object tag )
    {
      // The topic id is read again from the entity type when clicked, the same id the button's
      // visibility check used.
      string topicId = ((Entity)tag).getEntityType().getHelpTopicId();
      GameGuiManager.CurrentInstance.showHelpPanel(topicId);
    }

    /**
     * Called when the player clicks on the focus camera button.
     */
    public void onFocusCamera( object tag )
    {      
      GameCamera.CurrentInstance.setCameraModeFocusEntity( (PhysicalEntity)tag );
    }

    /**
     * Get the position.
     */
    public Vector2 getPosition()
    {
      // This requires the panel to be shown, since mPanel is null otherwise.
      return mPanel.getPosition();
    }

    /**
     * Creates the layout with context actions.
     * 
     */
    private GuiLayout createContextLayout(List<ContextAction> contextActions)
    {
      GuiGridLayout layout = new GuiGridLayout(-1);
      layout.setOuterMargin(0f);

      // The first selected entity supplies the starting state of every repeat toggle.
      PhysicalEntity referenceEntity = Selection.CurrentInstance.getEntity(0);

      for (int i = 0; i < contextActions.Count; i++)
      {
        ContextAction contextAction = contextActions[i];
        // Actions flagged Hidden get no button at all.
        if (!contextAction.hasAnyFlag(ContextActionFlags.Hidden))
        {
          ContextActionType contextActionType = contextAction.getContextActionType();
          Texture2D icon = contextAction.getIcon();
          string tooltip = contextAction.getTooltip();

          GuiButton button = null;
          // Actions that allow repeating get a toggle. Its toggle callback receives the action
          // type, and its click callback runs the action.
          if (contextAction.hasAnyFlag(ContextActionFlags.RepeaterAllowed))
          {
            GuiButtonToggle repeatButton = new GuiButtonToggle(icon, tooltip, GuiElementSize.Medium,
              GameGuiManager.CurrentInstance.onContextAction, contextAction );
            repeatButton.setToggleCallback(GameGuiManager.CurrentInstance.onContextActionToggleRepeater, contextActionType );
            if( referenceEntity != null )
            {
              repeatButton.setValue( referenceEntity.isRepeatContextAction( contextActionType ) );
            }

            button = repeatButton;
          }
          else
          {
            button = new GuiButton(icon, tooltip, GuiElementSize.Medium,
              GameGuiManager.CurrentInstance.onContextAction, contextAction );
          }
          GuiModifier modifier = new GuiModifier(button);

          // Marked actions are wrapped in a marker and are exempt from the context-action lock.
          // They can still be disabled when no selected entity can perform them.
          bool marked = MarkerManager.CurrentInstance.anyContextMarkers(contextActions[i].getContextActionType());
          if (marked)
          {
            layout.add(new GuiMarker(modifier, GuiElementSize.Medium ));
          }
          else
          {
            layout.add(modifier);
          }

          // The colour is set after the modifier is added to the grid. The grid holds the same
          // object, so the change still applies.
          modifier.setColor(GuiSettings.Instance.ButtonIconColor);
          modifier.setColorModifierType(ColorModifierType.ContentColor);
          
          if(!marked && GameGuiManager.CurrentInstance.hasAnyLockFlags(LockFlags.ContextActions) )
          {
            modifier.setEnabled(false);
          }

          // Handle tooltip and disabled state.
          string overallMessage = string.Empty;
          // overallMessage starts empty and collects the reason from the checks. If any selected
          // entity can perform the action, the button stays enabled.
          if( anyDoable(contextAction, ref overallMessage ) )
          {
            if( contextAction.hasAnyFlag( ContextActionFlags.RepeaterAllowed ) )
            {
              tooltip = tooltip + "\n" + StringList.get("tooltip_context_action_multiple");
            }

            GameAction gameAction = contextAction.getGameAction();
            
            // The repeat hint and the shortcut text are applied only when the action has a game
            // action. Otherwise the button keeps the tooltip from its constructor.
            if (gameAction != GameAction.Count)
            {
              button.setTooltip(tooltip + " " + GameUtil.createShortcutText(gameAction));
            }
          }
          else
          {
            // When no entity can perform the action, the button is disabled and the reason is
            // appended to its tooltip.
            modifier.setEnabled(false);
            tooltip = tooltip + "\n" + overallMessage;
            button.setTooltip(tooltip);
          }
        }
      }

      return layout;
    }

    /**
     * Determines if the given context action is doable on any entity in the selection.
     * 
     * @param contextAction Context action to check.
     * @param overallMessage Output message that tells why the context action is disabled.
     * 
     * @return true if doable on any entity.
     */
    private bool anyDoable( ContextAction contextAction,
      ref string overallMessage )
    {
      // Stops at the first entity that can perform the action. An empty selection returns false
      // and leaves the message as it was given.
      int selectionCount = Selection.CurrentInstance.getCount();
      
      for( int i=0; i<selectionCount; i++ )
      {
        // The message is passed by ref to every failing check, so it holds whatever those calls
        // last left in it.
        if( contextAction.doable( Selection.CurrentInstance.getEntity(i), ref overallMessage ) )
        {
          return true;
        }
      }

      return false;
    }

    /**
     * Creates the bottom-right layout for the selection panel.
     *
     * @param entity Entity for which to create the bottom-right layout.
     *
     * @return Bottom layout right.
     */
    private GuiLayout createBottomRightLayout(PhysicalEntity entity, float width)
    {
      GuiGridLayout statusLayout = new GuiGridLayout(-1);
      statusLayout.setOuterMargin(0f);

      // Status icons are added first, so the description width below is measured after them.
      addStatus(entity, statusLayout);

      string description = entity.getDescription();
      if (description != null && description.Length > 0)
      {
        // The description fills the width left after the icons and one inner margin. Its height is
        // one very small icon.
        addDescriptionLabel(statusLayout, entity,
          width - statusLayout.getWidth() - statusLayout.getInnerMargin(),
          GuiConstants.getIconSize(GuiElementSize.VerySmall));
      }

      return statusLayout;
    }

    /**
     * Obtains the panel which include the selection panel.
     *
     * return Selection panel.
     */
    public GuiPanel getPanel()
    {
      // Returns null while the panel is hidden.
      return mPanel;
    }
  }
}
