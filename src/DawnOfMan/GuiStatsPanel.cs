/*
 * Builds an info panel of settlement statistics: a title, then boxed sections for welfare and
 * prestige, human population, domestic animals and transport. createLayout creates the
 * single-column root grid and fills it through populateLayout, which clears and rebuilds every
 * section; update calls populateLayout again, so the whole panel is rebuilt on each update rather
 * than patched. Each section helper returns its own background box of the same adjusted width, and
 * its labels and bars take delegates that read counts and values from the entity and settlement
 * managers. mMainLayout is only assigned in createLayout, so createLayout must run before update
 * or populateLayout.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {
  public class GuiStatsPanel : GuiInfoPanel {

    /// <summary>
    /// Root single-column grid, created once in createLayout and then cleared and refilled by every
    /// populateLayout call.
    /// </summary>
    private GuiGridLayout mMainLayout;

    /// <summary>
    /// Unscaled width of each section box; every section passes it through
    /// GuiConstants.getAdjustedSize before setting its width.
    /// </summary>
    private const float LayoutWidth = 540;

    public GuiStatsPanel() {}

    protected override GuiLayout createLayout() {
      mMainLayout = new GuiGridLayout(1, GuiFlags.None);
      mMainLayout.setOuterMargin(0.0f);
      populateLayout();

      return mMainLayout;
    }
    
    public void populateLayout() {
      EntityTypeManager entityTypeManager = EntityTypeManager.CurrentInstance;
      EntityManager entityManager = EntityManager.CurrentInstance;
      // Without this clear, each call from update would append another full copy of the title and
      // all four sections.
      mMainLayout.clear();

      //Title.
      string settlementName = Scenario.CurrentInstance.getName();
      string originalSettlementName = SettlementManager.CurrentInstance.getSettlementName();
      // The settlement name is appended only when it is non-empty, giving for example "Scenario -
      // Village" instead of "Scenario - ". The location name appears only as the tooltip.
      if (originalSettlementName.Length > 0) {
        settlementName += " - " + originalSettlementName;
      }
      GuiLabel titleLabel = new GuiLabel(settlementName, GuiElementSize.Large, GuiFlags.AutoSize);
      titleLabel.setTextColor(GuiSettings.Instance.TextColorTitles);
      titleLabel.setTooltip(Scenario.CurrentInstance.getLocationName());
      mMainLayout.add(titleLabel);
      
      //General layout.
      mMainLayout.add(createTitleLabel(StringList.get("main")));
      mMainLayout.add(createMainLayout());
      mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

      //Humans layout.
      mMainLayout.add(createTitleLabel(StringList.get("humans")));
      mMainLayout.add(createHumansLayout());
      mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

      //Animals layout.
      mMainLayout.add(createTitleLabel(StringList.get("animals")));
      mMainLayout.add(createAnimalsLayout());
      mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

      //Transport layout.
      mMainLayout.add(createTitleLabel(StringList.get("transport")));
      mMainLayout.add(createTransportLayout());
    }

    private GuiLabel createTitleLabel(string str) {
      GuiLabel label = new GuiLabel(str, GuiElementSize.Medium);
      label.setTextColor(GuiSettings.Instance.TextColor);

      return label;
    }

    /// <summary>
    /// Maps welfare to four bands using strict greater-than checks: above 0.75 is green, above 0.5
    /// yellow, above 0.25 orange, otherwise red. For example, exactly 0.75 gives yellow and 0.3
    /// gives orange. The welfare bar receives this method as a delegate.
    /// </summary>
    private Color getWelfareColor() {
      float welfare = SettlementManager.CurrentInstance.getWelfare();

      if (welfare > 0.75f) {
        return Constants.ColorGreen;
      }
      else if (welfare > 0.5f) {
        return Constants.ColorYellow;
      }
      else if (welfare > 0.25f) {
        return Constants.ColorOrange;
      }
      else {
        return Constants.ColorRed;
      }
    }

    /// <summary>
    /// The prestige bar's color does not depend on the prestige value; it is always green.
    /// </summary>
    private Color getPrestigeColor() {
      return Constants.ColorGreen;
    }

    /// <summary>
    /// Holds two rows, welfare then prestige, each an icon tinted with the icon color followed by a
    /// bar. The bars get the manager's getter methods as delegates, while the tooltips are built
    /// once from the values read here.
    /// </summary>
    public GuiLayout createMainLayout() {
      Color iconColor = GuiSettings.Instance.IconColor;
      GuiGridLayout result = new GuiGridLayout(1, GuiFlags.None);
      result.setOuterMargin(GuiConstants.getMargin());
      result.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

      //Welfare.
      GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
      layout.setOuterMargin(0.0f);
      // Welfare is a fraction shown as a rounded percentage, e.g. 0.634 becomes 63 and then "63%".
      // The tooltip is fixed at build time and changes only when populateLayout runs again.
      string welfareTooltip = StringList.get("tooltip_welfare", Mathf.RoundToInt(SettlementManager.CurrentInstance.getWelfare() * 100.0f) + "%");
      layout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Welfare), GuiElementSize.Medium), iconColor, ColorModifierType.Color));
      GuiBar bar = new GuiBar(
        StringList.get("welfare"), //Title.
        SettlementManager.CurrentInstance.getWelfare, //Value.
        getWelfareColor, //Color.
        GuiElementSize.Medium, //Element size.
        GuiFlags.AutoSize | GuiFlags.Value);
      bar.setTooltip(welfareTooltip);
      layout.add(bar);

      result.add(layout);
      
      //Prestige.
      layout = new GuiGridLayout(-1, GuiFlags.None);
      layout.setOuterMargin(0.0f);
      // Prestige is scaled to thousandths, e.g. 0.4567 becomes 457 and reads "457/1000".
      string prestigeTooltip = StringList.get("tooltip_prestige", Mathf.RoundToInt(SettlementManager.CurrentInstance.getPrestige() * 1000.0f) + "/1000");
      layout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Prestige), GuiElementSize.Medium), iconColor, ColorModifierType.Color));
      GuiBar prestigeBar = new GuiBar(
        StringList.get("prestige"), //Title.
        SettlementManager.CurrentInstance.getPrestige, //Value.
        getPrestigeColor, //Color.
        GuiElementSize.Medium, //Element size.
        GuiFlags.AutoSize | GuiFlags.Value);
      prestigeBar.setTooltip(prestigeTooltip);
      layout.add(prestigeBar);
      
      result.add(layout);
      result.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
      return result;
    }

    public GuiLayout createHumansLayout() {
      EntityManager entityManager = EntityManager.CurrentInstance;
      // Any human type serves here only as the source of the gender- and age-specific icons used
      // by addHumanCountLabel.
      HumanType primitiveHuman = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();

      //Layout.
      GuiGridLayout result = new GuiGridLayout(1, GuiFlags.None);
      result.setOuterMargin(GuiConstants.getMargin());
      result.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

      //Totals.
      GuiGridLayout totalsLayout = new GuiGridLayout(3, GuiFlags.None);
      totalsLayout.setOuterMargin(0.0f);
      // Each CallbackCounter wraps a count getter, and its getCountString method is handed to the
      // label as the text callback.
      CallbackCounter residentHumanCounter = new CallbackCounter(EntityManager.CurrentInstance.getAliveResidentCount, true);
      totalsLayout.add(createLabel(GlobalResources.getIcon(Icon.Humans), residentHumanCounter.getCountString, StringList.get("tooltip_population")));
      CallbackCounter humanCapacity = new CallbackCounter(EntityManager.CurrentInstance.getHumanCapacity, true);
      totalsLayout.add(createLabel(GlobalResources.getIcon(Icon.Housing), humanCapacity.getCountString, StringList.get("tooltip_housing")));
      result.add(totalsLayout);

      //Human Counts Layout.
      GuiGridLayout humanCountsLayout = new GuiGridLayout(3, GuiFlags.None);
      humanCountsLayout.setOuterMargin(0.0f);
      // With three columns, this call order puts the male young, adult and old entries on the
      // first row and the female entries on the second.
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Male, Age.Young);
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Male, Age.Adult);
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Male, Age.Old);
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Female, Age.Young);
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Female, Age.Adult);
      addHumanCountLabel(primitiveHuman, humanCountsLayout, Gender.Female, Age.Old);
      result.add(humanCountsLayout);
      result.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
      return result;
    }

    /// <summary>
    /// Icon and text sit in a two-column grid and both carry the same tooltip, so hovering either
    /// one shows it. The text label's width is set to three times its height.
    /// </summary>
    private GuiLayout createLabel(Texture2D image, StringCallback callback, string tooltip) {
      GuiGridLayout layout = new GuiGridLayout(2, GuiFlags.None);
      layout.setMargin(0.0f);
      GuiLabel imageLabel = new GuiLabel(image, GuiElementSize.Medium);
      imageLabel.setTooltip(tooltip);
      layout.add(new GuiModifier(imageLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));
      GuiLabel label = new GuiLabel(callback, GuiElementSize.Medium);
      label.setTooltip(tooltip);
      label.setAlignment(TextAnchor.MiddleLeft);
      label.setWidth(label.getHeight() * 3.0f);
      layout.add(label);
      return layout;
    }

    public GuiLayout createAnimalsLayout() {

      //Animals layout.
      GuiGridLayout animalsLayout = new GuiGridLayout(1, GuiFlags.None);
      animalsLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
      animalsLayout.setOuterMargin(GuiConstants.getMargin());

      //Totals.
      GuiGridLayout totalsLayout = new GuiGridLayout(3, GuiFlags.None);
      totalsLayout.setOuterMargin(0.0f);
      CallbackCounter residentAnimalCounter = new CallbackCounter(
        EntityManager.CurrentInstance.getResidentAnimalCount,
        true);
      totalsLayout.add(createLabel(GlobalResources.getIcon(Icon.DomesticAnimals), residentAnimalCounter.getCountString,
        StringList.get("tooltip_animal_count")));
      CallbackCounter shelteredAnimalsCounter = new CallbackCounter(
        EntityManager.CurrentInstance.getShelteringAnimalCount,
        true);
      totalsLayout.add(createLabel(GlobalResources.getIcon(Icon.ShelteringAnimals), shelteredAnimalsCounter.getCountString,
        StringList.get("tooltip_sheltering_animals")));
      CallbackCounter animalCapacity = new CallbackCounter(EntityManager.CurrentInstance.getAnimalCapacity, true);
      // The capacity icon is taken from the stables entity type instead of a global icon.
      totalsLayout.add(createLabel(EntityTypeConstants.CurrentInstance.getStablesType().getIcon(), animalCapacity.getCountString,
        StringList.get("tooltip_animal_capacity")));
      animalsLayout.add(totalsLayout);

      //Counters.
      GuiGridLayout animalCountLayout = new GuiGridLayout(4, GuiFlags.None);
      animalCountLayout.setOuterMargin(0.0f);
      // Every AnimalType entry is visited, but only types with the Domestic flag get a counter,
      // four per row. The cast relies on getTypeEntities<AnimalType> returning only animal types.
      List<EntityType> animalTypes = EntityTypeManager.CurrentInstance.getTypeEntities<AnimalType>();
      int animalTypeCount = animalTypes.Count;
      for (int i = 0; i < animalTypeCount; i++) {
        AnimalType animalType = (AnimalType)animalTypes[i];
        if (animalType.hasAnyFlag(EntityFlags.Domestic)) {
          BeingCounter beingCounter = new BeingCounter(animalType);
          animalCountLayout.add(createLabel(animalType.getIcon(), beingCounter.getCountString, animalType.getName()));
        }
      }
      animalsLayout.add(animalCountLayout);
      animalsLayout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
      return animalsLayout;
    }

    public GuiLayout createTransportLayout() {
      //Transports layout.
      GuiGridLayout transportsLayout = new GuiGridLayout(3, GuiFlags.None);
      transportsLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
      transportsLayout.setOuterMargin(GuiConstants.getMargin());

      //Counters.
      List<EntityType> transportTypes = EntityTypeManager.CurrentInstance.getTypeEntities<TransportType>();
      int transportTypeCount = transportTypes.Count;
      for (int i = 0; i < transportTypeCount; i++) {
        TransportType transportType = (TransportType)transportTypes[i];
        BuildableCounter buildableCounter = new BuildableCounter(Team.Player, transportType);
        transportsLayout.add(createLabel(transportType.getIcon(), buildableCounter.getCountString, transportType.getName()));
      }

      transportsLayout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
      return transportsLayout;
    }

    public void addHumanCountLabel(HumanType primitiveHuman, GuiLayout layout, Gender gender, Age age) {
      // The string key is built from the lowercased enum names, e.g. Female and Adult give
      // "human_count_female_adult".
      string title = StringList.get("human_count_" + gender.ToString().ToLower() + "_" + age.ToString().ToLower());
      //Check pregnancy.
      if (gender == Gender.Female && age == Age.Adult) {
        int pregnantCount = EntityManager.CurrentInstance.getPregnantHumanCount();
        if (pregnantCount > 0) {
          title += " (" + StringList.get("pregnant") + ": " + pregnantCount + ")";
        }
      }

      //Add layout.
      ResidentCounter residentCounter = new ResidentCounter(gender, age);
      layout.add(createLabel(primitiveHuman.getIcon(gender, age), residentCounter.getCountString, title));
    }

    /// <summary>
    /// Rebuilding the whole layout also refreshes the tooltips and title, which are computed once
    /// per build.
    /// </summary>
    public override void update() {
      populateLayout();
    }

    public override string getTitle() {
      return StringList.get("stats");
    }

    public override Texture2D getIcon() {
      return GlobalResources.getIcon(Icon.Stats);
    }

    public override GameAction getGameAction() {
      return GameAction.OpenPanelStats;
    }
  }
}
