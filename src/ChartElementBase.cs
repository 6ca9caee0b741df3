internal abstract class ChartElementBase { internal ChartElementBase(ViewControllerBase c) {} }
