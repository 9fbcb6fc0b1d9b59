global using ComparisonOperator = Obvilin.Service.Shared.ConditionComponentFieldOperator;
global using FilterFlags = Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags;
