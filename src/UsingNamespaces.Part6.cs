namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.form { }
